// Stand-in for tools/baksmali.jar: a front end that takes the older command line Connector writes,
// baksmali [-c LIBS -d DIR] -x FILE, and hands it on to Debian's baksmali 2.5 as
// baksmali x [-d DIR] -b LIBS FILE (an empty -b for none), which writes ./out as before.
import java.util.ArrayList;
import java.util.List;

public class Baksmali {
    public static void main(String[] args) throws Exception {
        List<String> arguments = new ArrayList<String>();
        arguments.add("x");
        String libs = "";
        String file = null;
        for (int i = 0; i < args.length; i++) {
            if (args[i].equals("-c")) {
                libs = args[++i];
            } else if (args[i].equals("-d")) {
                arguments.add("-d");
                arguments.add(args[++i]);
            } else if (args[i].equals("-x")) {
                file = args[++i];
            }
        }
        arguments.add("-b");
        arguments.add(libs);
        arguments.add(file);
        org.jf.baksmali.Main.main(arguments.toArray(new String[0]));
    }
}
