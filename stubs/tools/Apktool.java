// Stand-in for tools/apktool.jar: a front end that takes the older command lines Connector writes,
// apktool d FILE OUTDIR and apktool if FILE, and hands them on to Debian's apktool 2.7 as
// apktool d FILE -o OUTDIR and apktool if FILE.
public class Apktool {
    public static void main(String[] args) throws Exception {
        if (args.length == 3 && args[0].equals("d")) {
            args = new String[] { "d", args[1], "-o", args[2] };
        }
        brut.apktool.Main.main(args);
    }
}
