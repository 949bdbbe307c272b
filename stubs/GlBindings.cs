// Stand-in for the outside OpenGL binding object that GlCommands drives. It is not a renderer: each
// call only adds its member name and arguments to Calls, so the GL path of a drawing can be followed.
// goqj(ref int), the answer to GlCommands.IsReady's unlock handshake, always refuses (returns 0).
using System.Collections.Generic;
using System.Linq;

namespace Acoustics
{
    public class GlBindings
    {
        public nint icqr;
        public readonly List<string> Calls = new List<string>();

        private void Record(string name, params object[] args)
        {
            Calls.Add(name + "(" + string.Join(",", args.Select(a => System.Convert.ToString(a, System.Globalization.CultureInfo.InvariantCulture))) + ")");
        }

        public void goqq(int mode) { Record("goqq", mode); }
        public void goqo() { Record("goqo"); }
        public void goqo(double x, double y, double z) { Record("goqo", x, y, z); }
        public void goql() { Record("goql"); }
        public void goql(float red, float green, float blue) { Record("goql", red, green, blue); }
        public void goqj() { Record("goqj"); }
        public void goqj(int value) { Record("goqj", value); }
        public void goqj(float value) { Record("goqj", value); }
        public void goqj(int first, int second) { Record("goqj", first, second); }
        public void goqj(float red, float green, float blue) { Record("goqj", red, green, blue); }
        public void goqj(float x, float y, float width, float height) { Record("goqj", x, y, width, height); }
        public void goqj(double m0, double m1, double m2, double m3, double m4, double m5) { Record("goqj", m0, m1, m2, m3, m4, m5); }
        public int goqj(ref int status) { Record("goqj", status); return 0; }
        public int goqi(int index) { Record("goqi", index); return 0; }
        public void goqi(bool enabled) { Record("goqi", enabled); }
        public void goqi(int x, int y) { Record("goqi", x, y); }
        public void goqi(double m0, double m1, double m2, double m3, double m4, double m5) { Record("goqi", m0, m1, m2, m3, m4, m5); }
        public void goqi(ref string name, ref float first, ref float second, ref float third) { Record("goqi", name, first, second, third); }
        public void goqk(int first, int second) { Record("goqk", first, second); }
        public void goqk(int x, int y, int width, int height) { Record("goqk", x, y, width, height); }
        public void goqk(float x, float y, float width, float height) { Record("goqk", x, y, width, height); }
        public void goqn(ref float values) { Record("goqn", values); }
        public void goqn(double x, double y, double z) { Record("goqn", x, y, z); }
        public void goqv() { Record("goqv"); }
        public void goqv(int precision) { Record("goqv", precision); }
        public void goqx() { Record("goqx"); }
        public void goqu() { Record("goqu"); }
        public void goqu(int target) { Record("goqu", target); }
        public void goqw() { Record("goqw"); }
        public void goqw(int mode) { Record("goqw", mode); }
        public void goqr(int bits) { Record("goqr", bits); }
        public void goqy(int shade) { Record("goqy", shade); }
        public void goqp() { Record("goqp"); }
    }
}
