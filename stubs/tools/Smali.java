// Stand-in for tools/smali.jar: a front end that takes the older command line Connector writes,
// smali DIR -o FILE, and hands it on to Debian's smali 2.5 as smali a DIR -o FILE.
public class Smali {
    public static void main(String[] args) throws Exception {
        String[] arguments = new String[args.length + 1];
        arguments[0] = "a";
        System.arraycopy(args, 0, arguments, 1, args.length);
        org.jf.smali.Main.main(arguments);
    }
}
