#!/usr/bin/env bash
# Lays tools/ beside DroidBuilder.exe in the folder given, with this machine's stand-ins for the
# tools the program runs (see README): front ends over Debian's smali, baksmali and apktool built
# from stubs/tools, Debian's signapk, a key made with openssl, a framework.honeycomb.jar holding
# the classes.dex of one small class, a blank placeholder for dexopt.img, and the device side of
# dexopt.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
tools="$1/tools"
mkdir -p "$tools"
classes=$(mktemp -d)
trap 'rm -rf "$classes"' EXIT

javac -nowarn -d "$classes" -cp "/usr/share/java/baksmali.jar:/usr/share/java/smali.jar:/usr/share/apktool/*" "$here"/tools/*.java
jarfile() { # NAME MAIN-CLASS CLASS-PATH-JARS...
  # A manifest line holds at most 72 bytes, so each jar goes on a continuation line.
  printf 'Class-Path: %s\n' "$3" > "$classes/manifest"
  [ $# -lt 4 ] || printf '  %s\n' "${@:4}" >> "$classes/manifest"
  jar cfme "$tools/$1" "$classes/manifest" "$2" -C "$classes" "$2.class"
}
jarfile baksmali.jar Baksmali /usr/share/java/baksmali.jar
jarfile smali.jar Smali /usr/share/java/smali.jar
jarfile apktool.jar Apktool /usr/share/apktool/*.jar
cp /usr/share/signapk/signapk.jar "$tools/signapk.jar"

if [ ! -f "$tools/sign.pk8" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=DroidBuilder \
    -keyout "$classes/key.pem" -out "$tools/sign.x509.pem" 2>/dev/null
  openssl pkcs8 -topk8 -nocrypt -outform DER -in "$classes/key.pem" -out "$tools/sign.pk8"
fi
# Baksmali loads framework.honeycomb.jar as a class path entry, so it must hold a dex.
printf '.class public Landroid/Honeycomb;\n.super Ljava/lang/Object;\n' > "$classes/Honeycomb.smali"
java -jar "$tools/smali.jar" "$classes/Honeycomb.smali" -o "$classes/classes.dex"
jar cf "$tools/framework.honeycomb.jar" -C "$classes" classes.dex
: > "$tools/dexopt.img"
cp "$here/dexopt-wrapper" "$tools/dexopt-wrapper"
