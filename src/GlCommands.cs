/*
 * Implements IGraphicsContext as a thin adapter over one GlBindings instance, gl. Each public
 * method either forwards its arguments unchanged to a gl binding, or first turns an enum into an
 * integer code from the nested GlConstants table and forwards that code. Nothing is buffered or
 * cached here, so every call reaches gl at once, and the only state the methods share lives in gl,
 * including the nint behind Handle. The enum-mapping methods throw ApplicationException for any
 * value they do not list, before calling gl. Many bindings share a name, such as goqj, and differ
 * only in argument count and type, so a parameter type chosen here decides which binding runs.
 */
using System;

namespace Acoustics
{
    public class GlCommands : IGraphicsContext
    {
        /// <summary>
        /// Maps each of the ten listed LineStyle members to one of the consecutive codes 0 through
        /// 9, in the order the cases appear, and hands that code to goqq. For example, Dot selects
        /// Value2B, which is 2, and Custom selects Value9, which is 9. A LineStyle value outside
        /// the list, such as an integer cast to the enum, reaches default and throws, so goqq is
        /// not called.
        /// </summary>
        public void SetLineStyle(LineStyle style)
        {
            // The starting 0 only satisfies definite assignment, since each path through the
            // switch overwrites it or throws. Solid sends 0 only because Value0 is 0.
            int glMode = 0;
            switch (style)
            {
                case LineStyle.Solid: glMode = GlConstants.Value0; break;
                case LineStyle.Dash: glMode = GlConstants.Value1C; break;
                case LineStyle.Dot: glMode = GlConstants.Value2B; break;
                case LineStyle.DashDot: glMode = GlConstants.Value3; break;
                case LineStyle.DashDotDot: glMode = GlConstants.Value4B; break;
                case LineStyle.LongDash: glMode = GlConstants.Value5; break;
                case LineStyle.ShortDash: glMode = GlConstants.Value6; break;
                case LineStyle.LongDashDot: glMode = GlConstants.Value7; break;
                case LineStyle.ShortDashDot: glMode = GlConstants.Value8B; break;
                case LineStyle.Custom: glMode = GlConstants.Value9; break;
                // The message names eBeginMode rather than the LineStyle parameter. Each mapping
                // method carries its own e-prefixed name in the same way, and that text is what a
                // search of logged exceptions must match.
                default: throw new System.ApplicationException("Unknown parameter value: eBeginMode");
            }
            gl.goqq(glMode);
        }

        /// <summary>
        /// Calls the parameterless goqo. SetVertex reaches a different goqo overload through its
        /// three doubles, so the two methods share only the binding name.
        /// </summary>
        public void Flush()
        {
            gl.goqo();
        }

        /// <summary>
        /// Float components pick the goql overload. SetVertex passes doubles to a goqo
        /// overload instead. Converting these arguments between float and double would route the
        /// call to another binding.
        /// </summary>
        public void SetColor(float red, float green, float blue)
        {
            gl.goql(red, green, blue);
        }

        public void SetVertex(double x, double y, double z)
        {
            gl.goqo(x, y, z);
        }

        /// <summary>
        /// Sends three floats to goqj. goqj is reached from eight methods with eight different
        /// argument lists, so the wrapper's parameter types alone pick the overload. SetLineWidth's
        /// single float goes to goqj(float) and SetFillRule's int goes to goqj(int), so declaring
        /// width as int would send line widths to the overload SetFillRule uses.
        /// </summary>
        public void SetFillColor(float red, float green, float blue)
        {
            gl.goqj(red, green, blue);
        }

        /// <summary>
        /// Passes only a reference to the first element and no length, so the array must be at
        /// least as long as goqn reads, and nothing here checks that. An empty array throws
        /// IndexOutOfRangeException, and a null array throws NullReferenceException, when colors[0]
        /// is evaluated and before goqn is entered.
        /// </summary>
        public void SetColorArray(float[] colors)
        {
            // OpenGL passes arrays by reference
            gl.goqn(ref colors[0]);
        }

        public void SetLineWidth(float width)
        {
            // An int argument from a caller is converted to float at this method's parameter, so
            // it still lands on goqj(float).
            gl.goqj(width);
        }
        /// <summary>
        /// Reads and writes gl.icqr directly, with no copy, check or cache. A value set here is
        /// exactly what gl holds, a change made inside gl shows on the next get, and zero is stored
        /// like any other value.
        /// </summary>
        public nint Handle
        {
            get
            {
                return gl.icqr;
            }
            set
            {
                gl.icqr = value;
            }
        }

        /// <summary>
        /// Calls goqv with no arguments, while SetPrecision uses the goqv(int) overload. This class
        /// does not track whether a path is open, so nothing here checks that BeginPath and EndPath
        /// are paired.
        /// </summary>
        public void BeginPath()
        {
            gl.goqv();
        }

        public void EndPath()
        {
            gl.goqx();
        }

        /// <summary>
        /// Calls goqj(ref int) twice and returns false exactly when the second call returns 0, and
        /// true for any other result. The first call's return value, not the value it may write
        /// into status, is what feeds the second call's argument.
        /// </summary>
        public Boolean IsReady()
        {
            // status starts at 0 because C# requires a ref argument to be definitely assigned
            // before the call.
            int status = 0;
            int first = gl.goqj(ref status);
            // Convert.ToInt32 rounds to the nearest integer, with ties going to even. For example,
            // a first result of 10 gives 2.091, then 2, then 2 XOR 183713840 = 183713842. Any int
            // times 0.2091 stays inside int range, so no OverflowException can occur here.
            status = Convert.ToInt32(first * 0.2091) ^ 183713840;
            if (gl.goqj(ref status) == 0)
                return false;
            return true;
        }

        /// <summary>
        /// Forwards six doubles to goqi. SetTransform has the same parameter list but calls goqj,
        /// so the two methods differ only in which binding receives the values.
        /// </summary>
        public void MultiplyTransform(double m0, double m1, double m2, double m3, double m4, double m5)
        {
            gl.goqi(m0, m1, m2, m3, m4, m5);
        }

        /// <summary>
        /// Parameterless goqu, while SetEncoding reaches goqu(int).
        /// </summary>
        public void Save()
        {
            gl.goqu();
        }

        /// <summary>
        /// Maps the three DrawMode members to the consecutive codes 5888, 5889 and 5890 and passes
        /// the code to goqw(int). Anything else throws before goqw runs, with eMatrixMode in the
        /// message. Commit calls the parameterless goqw instead.
        /// </summary>
        public void SetDrawMode(DrawMode mode)
        {
            int glMatrixMode = 0;
            switch (mode)
            {
                case DrawMode.DrawOutline: glMatrixMode = GlConstants.Value5888;
                    break;
                case DrawMode.DrawShaded: glMatrixMode = GlConstants.Value5889;
                    break;
                case DrawMode.DrawFilled: glMatrixMode = GlConstants.Value5890;
                    break;
                default: throw new System.ApplicationException("Unknown parameter value: eMatrixMode");
            }
            gl.goqw(glMatrixMode);
        }

        public void SetTransform(double m0, double m1, double m2, double m3, double m4, double m5)
        {
            gl.goqj(m0, m1, m2, m3, m4, m5);
        }

        /// <summary>
        /// Four floats go to goqk, while SetClipRect sends four ints and SetJoin sends two ints to
        /// the same name. Int arguments passed here are converted to float at this parameter and
        /// still land on the float overload. SetScissor takes the same four floats but calls goqj.
        /// </summary>
        public void SetViewport(float x, float y, float width, float height)
        {
            gl.goqk(x, y, width, height);
        }

        /// <summary>
        /// Three doubles select goqn(double, double, double), while SetColorArray reaches goqn
        /// through a ref float.
        /// </summary>
        public void Translate(double x, double y, double z)
        {
            gl.goqn(x, y, z);
        }

        public void SetClipRect(int x, int y, int width, int height)
        {
            gl.goqk(x, y, width, height);
        }

        /// <summary>
        /// goqv(int), the overload beside the parameterless one BeginPath uses.
        /// </summary>
        public void SetPrecision(int precision)
        {
            gl.goqv(precision);
        }

        /// <summary>
        /// The parameterless goqw, distinct from the goqw(int) that SetDrawMode calls.
        /// </summary>
        public void Commit()
        {
            gl.goqw();
        }

        /// <summary>
        /// Builds a bit mask for goqr by testing each of the twenty listed StyleFlags members on
        /// its own and ORing in a fixed power of two, from Visible as bit 0 (1) up to Reserved as
        /// bit 19 (524288). For example, Visible | Bold | Fill gives 1 | 4 | 128 = 133. The enum is
        /// read only through the != 0 tests, so the output bits come from GlConstants whatever bit
        /// values StyleFlags itself uses, and any bits of flags outside these twenty are dropped.
        /// Unlike the switch-based methods, this one never throws, and passing no flags calls
        /// goqr(0).
        /// </summary>
        public void SetStyleFlags(StyleFlags flags)
        {
            // With all twenty members set, bits reaches 1048575, the same value as Value1048575.
            int bits = 0;
            if ((flags & StyleFlags.Visible) != 0)
                bits = bits | GlConstants.Value1B;
            if ((flags & StyleFlags.Enabled) != 0)
                bits = bits | GlConstants.Value2;
            if ((flags & StyleFlags.Bold) != 0)
                bits = bits | GlConstants.Value4;
            if ((flags & StyleFlags.Italic) != 0)
                bits = bits | GlConstants.Value8;
            if ((flags & StyleFlags.Underline) != 0)
                bits = bits | GlConstants.Value16;
            if ((flags & StyleFlags.Strike) != 0)
                bits = bits | GlConstants.Value32;
            if ((flags & StyleFlags.Shadow) != 0)
                bits = bits | GlConstants.Value64;
            if ((flags & StyleFlags.Fill) != 0)
                bits = bits | GlConstants.Value128;
            if ((flags & StyleFlags.Dashed) != 0)
                bits = bits | GlConstants.Value256B;
            if ((flags & StyleFlags.Hidden) != 0)
                bits = bits | GlConstants.Value512B;
            if ((flags & StyleFlags.Locked) != 0)
                bits = bits | GlConstants.Value1024;
            if ((flags & StyleFlags.Selected) != 0)
                bits = bits | GlConstants.Value2048;
            if ((flags & StyleFlags.Highlighted) != 0)
                bits = bits | GlConstants.Value4096;
            if ((flags & StyleFlags.Disabled) != 0)
                bits = bits | GlConstants.Value8192;
            if ((flags & StyleFlags.ReadOnly) != 0)
                bits = bits | GlConstants.Value16384;
            if ((flags & StyleFlags.Hover) != 0)
                bits = bits | GlConstants.Value32768;
            if ((flags & StyleFlags.Focus) != 0)
                bits = bits | GlConstants.Value65536;
            if ((flags & StyleFlags.Pressed) != 0)
                bits = bits | GlConstants.Value131072;
            if ((flags & StyleFlags.Ordered) != 0)
                bits = bits | GlConstants.Value262144;
            if ((flags & StyleFlags.Reserved) != 0)
                bits = bits | GlConstants.Value524288;
            gl.goqr(bits);
        }

        public void SetScissor(float x, float y, float width, float height)
        {
            gl.goqj(x, y, width, height);
        }

        /// <summary>
        /// goql with no arguments, while SetColor uses goql with three floats.
        /// </summary>
        public void ClearLayers()
        {
            gl.goql();
        }

        /// <summary>
        /// Returns goqi's int result unchanged. index is not range-checked here, so any bound is
        /// enforced only inside goqi, if at all.
        /// </summary>
        public int GetLayer(int index)
        {
            return gl.goqi(index);
        }

        /// <summary>
        /// Only Normal and Reversed are accepted. Both map to adjacent codes, and anything else
        /// throws before goqj is called.
        /// </summary>
        public void SetLayer(int layer, LayerOrder order)
        {
            // The starting 0 only satisfies definite assignment, because both branches replace it
            // and the final else throws.
            int glList = 0;
            if (order == LayerOrder.Normal)
                glList = GlConstants.Value4864;
            else if (order == LayerOrder.Reversed)
                glList = GlConstants.Value4865;
            else throw new System.ApplicationException("Unknown parameter value: eListMode");
            // layer passes through unchanged beside the mapped code. For example, SetLayer(3,
            // LayerOrder.Reversed) calls goqj(3, 4865).
            gl.goqj(layer, glList);
        }

        /// <summary>
        /// Accepts exactly one member: Default becomes 2929 for goqu(int). Every other TextEncoding
        /// value throws with eGetTarget in the message, so supporting another encoding means adding
        /// a branch here.
        /// </summary>
        public void SetEncoding(TextEncoding encoding)
        {
            int glTarget = 0;
            if (encoding == TextEncoding.Default) glTarget = GlConstants.Value2929;
            else throw new System.ApplicationException("Unknown parameter value: eGetTarget");
            gl.goqu(glTarget);
        }

        /// <summary>
        /// Off becomes 7424 and On becomes 7425 for goqy. Any other value throws with eShadingModel
        /// in the message before goqy is reached.
        /// </summary>
        public void SetAntialias(Antialiasing mode)
        {
            int glShade = 0;
            if (mode == Antialiasing.Off) glShade = GlConstants.Value7424;
            else if (mode == Antialiasing.On) glShade = GlConstants.Value7425;
            else throw new System.ApplicationException("Unknown parameter value: eShadingModel");
            gl.goqy(glShade);
        }

        /// <summary>
        /// Begin calls the parameterless goqj and End calls goqp. This class keeps no count of open
        /// Begin calls, so nothing here checks nesting or pairing.
        /// </summary>
        public void Begin()
        {
            gl.goqj();
        }

        public void End()
        {
            gl.goqp();
        }

        /// <summary>
        /// All four arguments go by reference, so goqi sees the caller's current values, and
        /// anything it writes lands directly in the caller's variables. C# requires each variable
        /// to be assigned before the call.
        /// </summary>
        public void ReadStyle(ref string name, ref float first, ref float second, ref float third)
        {
            gl.goqi(ref name, ref first, ref second, ref third);
        }

        /// <summary>
        /// Validates and maps both arguments before the single goqk call, checking cap first, so
        /// when both are invalid the eDrawBufferMode message wins and goqk is not called. Butt maps
        /// to 0, and Round through CustomCap map to the consecutive codes 1024 to 1032. Start,
        /// Middle and End map to 6912, 6913 and 6914. For example, Square with End calls goqk(1025,
        /// 6914).
        /// </summary>
        public void SetJoin(CapStyle cap, CapPosition position)
        {
            int glBuffer = 0;
            switch (cap)
            {
                case CapStyle.Butt: glBuffer = GlConstants.Value0; break;
                case CapStyle.Round: glBuffer = GlConstants.Value1024B; break;
                case CapStyle.Square: glBuffer = GlConstants.Value1025; break;
                case CapStyle.Triangle: glBuffer = GlConstants.Value1026; break;
                case CapStyle.Miter: glBuffer = GlConstants.Value1027; break;
                case CapStyle.Bevel: glBuffer = GlConstants.Value1028; break;
                case CapStyle.Rounded: glBuffer = GlConstants.Value1029; break;
                case CapStyle.Flat: glBuffer = GlConstants.Value1030; break;
                case CapStyle.Tapered: glBuffer = GlConstants.Value1031; break;
                case CapStyle.CustomCap: glBuffer = GlConstants.Value1032; break;
                default: throw new System.ApplicationException("Unknown parameter value: eDrawBufferMode");
            }
            // position is checked only after cap has been accepted. If position throws, the
            // glBuffer already computed is simply discarded.
            int glPolygon = 0;
            switch (position)
            {
                case CapPosition.Start: glPolygon = GlConstants.Value6912; break;
                case CapPosition.Middle: glPolygon = GlConstants.Value6913; break;
                case CapPosition.End: glPolygon = GlConstants.Value6914; break;
                default: throw new System.ApplicationException("Unknown parameter value: ePolygonMode");
            }
            gl.goqk(glBuffer, glPolygon);
        }

        /// <summary>
        /// NonZero becomes 2304 and EvenOdd becomes 2305, passed to goqj(int). Any other value
        /// throws with eFrontFaceDirection in the message.
        /// </summary>
        public void SetFillRule(FillRule rule)
        {
            int glFace = 0;
            if (rule == FillRule.NonZero) glFace = GlConstants.Value2304;
            else if (rule == FillRule.EvenOdd) glFace = GlConstants.Value2305;
            else throw new System.ApplicationException("Unknown parameter value: eFrontFaceDirection");
            gl.goqj(glFace);
        }

        /// <summary>
        /// goqi receives the Boolean as it is. C# has no implicit conversion from bool to int, so
        /// this call cannot bind to the goqi(int) overload that GetLayer uses.
        /// </summary>
        public void SetClipping(Boolean enabled)
        {
            gl.goqi(enabled);
        }

        /// <summary>
        /// Two ints select goqi(int, int), a different overload from the single-int one that
        /// GetLayer reads a result from.
        /// </summary>
        public void SetOffset(int x, int y)
        {
            gl.goqi(x, y);
        }

        /// <summary>
        /// Created by the field initializer before any constructor body runs, so each GlCommands
        /// owns its own GlBindings from the start. Every method and Handle act on that one
        /// instance, and nothing in this class assigns the field again.
        /// </summary>
        private GlBindings gl = new GlBindings();

        /// <summary>
        /// A private table of int constants, each named after its own value. The letters after the
        /// digits tell apart names that repeat a value, so Value1, Value1B and Value1C through
        /// Value1J are all 1, and Value256B equals Value256. As const fields, their values are
        /// compiled into each use, and because the class is private those uses are only in this
        /// file.
        /// </summary>
        private class GlConstants
        {
            /// <summary>
            /// The one non-const member, a static readonly object holding a boxed 4099. Reading it
            /// as a number needs an (int) cast, and == between two object references compares
            /// identity rather than value, unlike the Value4099 constant further down.
            /// </summary>
            static public readonly Object Value4099Boxed = 4099;
            public const int Value1 = 1;
            public const int Value256 = 256;
            public const int Value257 = 257;
            public const int Value258 = 258;
            public const int Value259 = 259;
            public const int Value260 = 260;
            public const int Value512 = 512;
            public const int Value513 = 513;
            public const int Value514 = 514;
            public const int Value515 = 515;
            public const int Value516 = 516;
            public const int Value517 = 517;
            public const int Value518 = 518;
            public const int Value519 = 519;
            /// <summary>
            /// Twenty single-bit values, from 1 up to 524288, one for each flag SetStyleFlags
            /// tests. Bit n is 2 to the n, so Value1024 is bit 10 and is the bit for Locked.
            /// </summary>
            public const int Value1B = 1;
            public const int Value2 = 2;
            public const int Value4 = 4;
            public const int Value8 = 8;
            public const int Value16 = 16;
            public const int Value32 = 32;
            public const int Value64 = 64;
            public const int Value128 = 128;
            public const int Value256B = 256;
            public const int Value512B = 512;
            public const int Value1024 = 1024;
            public const int Value2048 = 2048;
            public const int Value4096 = 4096;
            public const int Value8192 = 8192;
            public const int Value16384 = 16384;
            public const int Value32768 = 32768;
            public const int Value65536 = 65536;
            public const int Value131072 = 131072;
            public const int Value262144 = 262144;
            public const int Value524288 = 524288;
            /// <summary>
            /// Equals 2^20 − 1, which is all twenty bits above set at once.
            /// </summary>
            public const int Value1048575 = 1048575;
            /// <summary>
            /// Consecutive codes 0 through 9, used by SetLineStyle. Value0 also serves as the Butt
            /// code in SetJoin.
            /// </summary>
            public const int Value0 = 0;
            public const int Value1C = 1;
            public const int Value2B = 2;
            public const int Value3 = 3;
            public const int Value4B = 4;
            public const int Value5 = 5;
            public const int Value6 = 6;
            public const int Value7 = 7;
            public const int Value8B = 8;
            public const int Value9 = 9;
            public const int Value0B = 0;
            public const int Value1D = 1;
            public const int Value768 = 768;
            public const int Value769 = 769;
            public const int Value770 = 770;
            public const int Value771 = 771;
            public const int Value772 = 772;
            public const int Value773 = 773;
            public const int Value774 = 774;
            public const int Value775 = 775;
            public const int Value776 = 776;
            public const int Value1E = 1;
            public const int Value0C = 0;
            public const int Value12288 = 12288;
            public const int Value12289 = 12289;
            public const int Value12290 = 12290;
            public const int Value12291 = 12291;
            public const int Value12292 = 12292;
            public const int Value12293 = 12293;
            public const int Value5120 = 5120;
            public const int Value5121 = 5121;
            public const int Value5122 = 5122;
            public const int Value5123 = 5123;
            public const int Value5124 = 5124;
            public const int Value5125 = 5125;
            public const int Value5126 = 5126;
            public const int Value5127 = 5127;
            public const int Value5128 = 5128;
            public const int Value5129 = 5129;
            public const int Value5130 = 5130;
            public const int Value0D = 0;
            /// <summary>
            /// Runs from 1024 through 1036 in steps of one. SetJoin uses 1024 to 1032 for Round
            /// through CustomCap.
            /// </summary>
            public const int Value1024B = 1024;
            public const int Value1025 = 1025;
            public const int Value1026 = 1026;
            public const int Value1027 = 1027;
            public const int Value1028 = 1028;
            public const int Value1029 = 1029;
            public const int Value1030 = 1030;
            public const int Value1031 = 1031;
            public const int Value1032 = 1032;
            public const int Value1033 = 1033;
            public const int Value1034 = 1034;
            public const int Value1035 = 1035;
            public const int Value1036 = 1036;
            public const int Value0E = 0;
            public const int Value1280 = 1280;
            public const int Value1281 = 1281;
            public const int Value1282 = 1282;
            public const int Value1283 = 1283;
            public const int Value1284 = 1284;
            public const int Value1285 = 1285;
            public const int Value1536 = 1536;
            public const int Value1537 = 1537;
            public const int Value1538 = 1538;
            public const int Value1539 = 1539;
            public const int Value1540 = 1540;
            public const int Value1792 = 1792;
            public const int Value1793 = 1793;
            public const int Value1794 = 1794;
            public const int Value1795 = 1795;
            public const int Value1796 = 1796;
            public const int Value1797 = 1797;
            public const int Value1798 = 1798;
            public const int Value1799 = 1799;
            /// <summary>
            /// Repeats Value2048, with the B suffix keeping the name unique.
            /// </summary>
            public const int Value2048B = 2048;
            public const int Value2049 = 2049;
            /// <summary>
            /// The pair SetFillRule sends.
            /// </summary>
            public const int Value2304 = 2304;
            public const int Value2305 = 2305;
            public const int Value2560 = 2560;
            public const int Value2561 = 2561;
            public const int Value2562 = 2562;
            public const int Value2816 = 2816;
            public const int Value2817 = 2817;
            public const int Value2818 = 2818;
            public const int Value2819 = 2819;
            public const int Value2820 = 2820;
            public const int Value2821 = 2821;
            public const int Value2822 = 2822;
            public const int Value2823 = 2823;
            public const int Value2824 = 2824;
            public const int Value2825 = 2825;
            public const int Value2832 = 2832;
            public const int Value2833 = 2833;
            public const int Value2834 = 2834;
            public const int Value2835 = 2835;
            public const int Value2848 = 2848;
            public const int Value2849 = 2849;
            public const int Value2850 = 2850;
            public const int Value2851 = 2851;
            public const int Value2852 = 2852;
            public const int Value2853 = 2853;
            public const int Value2854 = 2854;
            public const int Value2864 = 2864;
            public const int Value2865 = 2865;
            public const int Value2866 = 2866;
            public const int Value2867 = 2867;
            public const int Value2880 = 2880;
            public const int Value2881 = 2881;
            public const int Value2882 = 2882;
            public const int Value2883 = 2883;
            public const int Value2884 = 2884;
            public const int Value2885 = 2885;
            public const int Value2886 = 2886;
            public const int Value2896 = 2896;
            public const int Value2897 = 2897;
            public const int Value2898 = 2898;
            public const int Value2899 = 2899;
            public const int Value2900 = 2900;
            public const int Value2901 = 2901;
            public const int Value2902 = 2902;
            public const int Value2903 = 2903;
            public const int Value2912 = 2912;
            public const int Value2913 = 2913;
            public const int Value2914 = 2914;
            public const int Value2915 = 2915;
            public const int Value2916 = 2916;
            public const int Value2917 = 2917;
            public const int Value2918 = 2918;
            public const int Value2928 = 2928;
            /// <summary>
            /// The only code SetEncoding can send.
            /// </summary>
            public const int Value2929 = 2929;
            public const int Value2930 = 2930;
            public const int Value2931 = 2931;
            public const int Value2932 = 2932;
            public const int Value2944 = 2944;
            public const int Value2960 = 2960;
            public const int Value2961 = 2961;
            public const int Value2962 = 2962;
            public const int Value2963 = 2963;
            public const int Value2964 = 2964;
            public const int Value2965 = 2965;
            public const int Value2966 = 2966;
            public const int Value2967 = 2967;
            public const int Value2968 = 2968;
            public const int Value2976 = 2976;
            public const int Value2977 = 2977;
            public const int Value2978 = 2978;
            public const int Value2979 = 2979;
            public const int Value2980 = 2980;
            public const int Value2981 = 2981;
            public const int Value2982 = 2982;
            public const int Value2983 = 2983;
            public const int Value2984 = 2984;
            public const int Value2992 = 2992;
            public const int Value2993 = 2993;
            public const int Value3008 = 3008;
            public const int Value3009 = 3009;
            public const int Value3010 = 3010;
            public const int Value3024 = 3024;
            public const int Value3040 = 3040;
            public const int Value3041 = 3041;
            public const int Value3042 = 3042;
            public const int Value3056 = 3056;
            public const int Value3057 = 3057;
            public const int Value3058 = 3058;
            public const int Value3072 = 3072;
            public const int Value3073 = 3073;
            public const int Value3074 = 3074;
            public const int Value3088 = 3088;
            public const int Value3089 = 3089;
            public const int Value3104 = 3104;
            public const int Value3105 = 3105;
            public const int Value3106 = 3106;
            public const int Value3107 = 3107;
            public const int Value3120 = 3120;
            public const int Value3121 = 3121;
            public const int Value3122 = 3122;
            public const int Value3123 = 3123;
            public const int Value3136 = 3136;
            public const int Value3152 = 3152;
            public const int Value3153 = 3153;
            public const int Value3154 = 3154;
            public const int Value3155 = 3155;
            public const int Value3156 = 3156;
            public const int Value3168 = 3168;
            public const int Value3169 = 3169;
            public const int Value3170 = 3170;
            public const int Value3171 = 3171;
            public const int Value3184 = 3184;
            public const int Value3185 = 3185;
            public const int Value3186 = 3186;
            public const int Value3187 = 3187;
            public const int Value3188 = 3188;
            public const int Value3189 = 3189;
            public const int Value3190 = 3190;
            public const int Value3191 = 3191;
            public const int Value3192 = 3192;
            public const int Value3193 = 3193;
            public const int Value3248 = 3248;
            public const int Value3249 = 3249;
            public const int Value3250 = 3250;
            public const int Value3251 = 3251;
            public const int Value3252 = 3252;
            public const int Value3253 = 3253;
            public const int Value3254 = 3254;
            public const int Value3255 = 3255;
            public const int Value3256 = 3256;
            public const int Value3257 = 3257;
            public const int Value3312 = 3312;
            public const int Value3313 = 3313;
            public const int Value3314 = 3314;
            public const int Value3315 = 3315;
            public const int Value3316 = 3316;
            public const int Value3317 = 3317;
            public const int Value3328 = 3328;
            public const int Value3329 = 3329;
            public const int Value3330 = 3330;
            public const int Value3331 = 3331;
            public const int Value3332 = 3332;
            public const int Value3333 = 3333;
            public const int Value3344 = 3344;
            public const int Value3345 = 3345;
            public const int Value3346 = 3346;
            public const int Value3347 = 3347;
            public const int Value3348 = 3348;
            public const int Value3349 = 3349;
            public const int Value3350 = 3350;
            public const int Value3351 = 3351;
            public const int Value3352 = 3352;
            public const int Value3353 = 3353;
            public const int Value3354 = 3354;
            public const int Value3355 = 3355;
            public const int Value3356 = 3356;
            public const int Value3357 = 3357;
            public const int Value3358 = 3358;
            public const int Value3359 = 3359;
            public const int Value3376 = 3376;
            public const int Value3377 = 3377;
            public const int Value3378 = 3378;
            public const int Value3379 = 3379;
            public const int Value3380 = 3380;
            public const int Value3381 = 3381;
            public const int Value3382 = 3382;
            public const int Value3383 = 3383;
            public const int Value3384 = 3384;
            public const int Value3385 = 3385;
            public const int Value3386 = 3386;
            public const int Value3387 = 3387;
            public const int Value3408 = 3408;
            public const int Value3409 = 3409;
            public const int Value3410 = 3410;
            public const int Value3411 = 3411;
            public const int Value3412 = 3412;
            public const int Value3413 = 3413;
            public const int Value3414 = 3414;
            public const int Value3415 = 3415;
            public const int Value3416 = 3416;
            public const int Value3417 = 3417;
            public const int Value3418 = 3418;
            public const int Value3419 = 3419;
            public const int Value3440 = 3440;
            public const int Value3456 = 3456;
            public const int Value3472 = 3472;
            public const int Value3473 = 3473;
            public const int Value3474 = 3474;
            public const int Value3475 = 3475;
            public const int Value3476 = 3476;
            public const int Value3477 = 3477;
            public const int Value3478 = 3478;
            public const int Value3479 = 3479;
            public const int Value3480 = 3480;
            public const int Value3504 = 3504;
            public const int Value3505 = 3505;
            public const int Value3506 = 3506;
            public const int Value3507 = 3507;
            public const int Value3508 = 3508;
            public const int Value3509 = 3509;
            public const int Value3510 = 3510;
            public const int Value3511 = 3511;
            public const int Value3512 = 3512;
            public const int Value3536 = 3536;
            public const int Value3537 = 3537;
            public const int Value3538 = 3538;
            public const int Value3539 = 3539;
            public const int Value3552 = 3552;
            public const int Value3553 = 3553;
            public const int Value3568 = 3568;
            public const int Value3569 = 3569;
            public const int Value3570 = 3570;
            public const int Value3571 = 3571;
            public const int Value3572 = 3572;
            /// <summary>
            /// Value4096B, together with Value16384B and Value8192B further down, repeats a value
            /// from the flag series, with the suffix keeping each name unique.
            /// </summary>
            public const int Value4096B = 4096;
            public const int Value4097 = 4097;
            public const int Value4099 = 4099;
            public const int Value4100 = 4100;
            public const int Value4101 = 4101;
            public const int Value4352 = 4352;
            public const int Value4353 = 4353;
            public const int Value4354 = 4354;
            public const int Value16384B = 16384;
            public const int Value16385 = 16385;
            public const int Value16386 = 16386;
            public const int Value16387 = 16387;
            public const int Value16388 = 16388;
            public const int Value16389 = 16389;
            public const int Value16390 = 16390;
            public const int Value16391 = 16391;
            public const int Value4608 = 4608;
            public const int Value4609 = 4609;
            public const int Value4610 = 4610;
            public const int Value4611 = 4611;
            public const int Value4612 = 4612;
            public const int Value4613 = 4613;
            public const int Value4614 = 4614;
            public const int Value4615 = 4615;
            public const int Value4616 = 4616;
            public const int Value4617 = 4617;
            /// <summary>
            /// The two adjacent codes SetLayer chooses between.
            /// </summary>
            public const int Value4864 = 4864;
            public const int Value4865 = 4865;
            public const int Value5376 = 5376;
            public const int Value5377 = 5377;
            public const int Value5378 = 5378;
            public const int Value5379 = 5379;
            public const int Value5380 = 5380;
            public const int Value5381 = 5381;
            public const int Value5382 = 5382;
            public const int Value5383 = 5383;
            public const int Value5384 = 5384;
            public const int Value5385 = 5385;
            public const int Value5386 = 5386;
            public const int Value5387 = 5387;
            public const int Value5388 = 5388;
            public const int Value5389 = 5389;
            public const int Value5390 = 5390;
            public const int Value5391 = 5391;
            public const int Value5632 = 5632;
            public const int Value5633 = 5633;
            public const int Value5634 = 5634;
            public const int Value5635 = 5635;
            /// <summary>
            /// The three consecutive codes SetDrawMode chooses between.
            /// </summary>
            public const int Value5888 = 5888;
            public const int Value5889 = 5889;
            public const int Value5890 = 5890;
            public const int Value6144 = 6144;
            public const int Value6145 = 6145;
            public const int Value6146 = 6146;
            public const int Value6400 = 6400;
            public const int Value6401 = 6401;
            public const int Value6402 = 6402;
            public const int Value6403 = 6403;
            public const int Value6404 = 6404;
            public const int Value6405 = 6405;
            public const int Value6406 = 6406;
            public const int Value6407 = 6407;
            public const int Value6408 = 6408;
            public const int Value6409 = 6409;
            public const int Value6410 = 6410;
            public const int Value6656 = 6656;
            /// <summary>
            /// The position codes SetJoin pairs with a cap code.
            /// </summary>
            public const int Value6912 = 6912;
            public const int Value6913 = 6913;
            public const int Value6914 = 6914;
            public const int Value7168 = 7168;
            public const int Value7169 = 7169;
            public const int Value7170 = 7170;
            /// <summary>
            /// The pair SetAntialias chooses between.
            /// </summary>
            public const int Value7424 = 7424;
            public const int Value7425 = 7425;
            public const int Value7680 = 7680;
            public const int Value7681 = 7681;
            public const int Value7682 = 7682;
            public const int Value7683 = 7683;
            public const int Value7936 = 7936;
            public const int Value7937 = 7937;
            public const int Value7938 = 7938;
            public const int Value7939 = 7939;
            public const int Value8192B = 8192;
            public const int Value8193 = 8193;
            public const int Value8194 = 8194;
            public const int Value8195 = 8195;
            public const int Value8448 = 8448;
            public const int Value8449 = 8449;
            public const int Value8704 = 8704;
            public const int Value8705 = 8705;
            public const int Value8960 = 8960;
            public const int Value9216 = 9216;
            public const int Value9217 = 9217;
            public const int Value9218 = 9218;
            public const int Value9472 = 9472;
            public const int Value9473 = 9473;
            public const int Value9474 = 9474;
            public const int Value9728 = 9728;
            public const int Value9729 = 9729;
            public const int Value9984 = 9984;
            public const int Value9985 = 9985;
            public const int Value9986 = 9986;
            public const int Value9987 = 9987;
            public const int Value10240 = 10240;
            public const int Value10241 = 10241;
            public const int Value10242 = 10242;
            public const int Value10243 = 10243;
            public const int Value10496 = 10496;
            public const int Value10497 = 10497;
            public const int Value1F = 1;
            public const int Value2C = 2;
            public const int Value65535 = 65535;
            public const int Value32824 = 32824;
            public const int Value10752 = 10752;
            public const int Value10753 = 10753;
            public const int Value10754 = 10754;
            public const int Value32823 = 32823;
            public const int Value32827 = 32827;
            public const int Value32828 = 32828;
            public const int Value32829 = 32829;
            public const int Value32830 = 32830;
            public const int Value32831 = 32831;
            public const int Value32832 = 32832;
            public const int Value32833 = 32833;
            public const int Value32834 = 32834;
            public const int Value32835 = 32835;
            public const int Value32836 = 32836;
            public const int Value32837 = 32837;
            public const int Value32838 = 32838;
            public const int Value32839 = 32839;
            public const int Value32840 = 32840;
            public const int Value32841 = 32841;
            public const int Value32842 = 32842;
            public const int Value32843 = 32843;
            public const int Value32844 = 32844;
            public const int Value32845 = 32845;
            public const int Value10768 = 10768;
            public const int Value32847 = 32847;
            public const int Value32848 = 32848;
            public const int Value32849 = 32849;
            public const int Value32850 = 32850;
            public const int Value32851 = 32851;
            public const int Value32852 = 32852;
            public const int Value32853 = 32853;
            public const int Value32854 = 32854;
            public const int Value32855 = 32855;
            public const int Value32856 = 32856;
            public const int Value32857 = 32857;
            public const int Value32858 = 32858;
            public const int Value32859 = 32859;
            public const int Value32860 = 32860;
            public const int Value32861 = 32861;
            public const int Value32862 = 32862;
            public const int Value32863 = 32863;
            public const int Value32864 = 32864;
            public const int Value32865 = 32865;
            public const int Value32867 = 32867;
            public const int Value32868 = 32868;
            public const int Value32870 = 32870;
            public const int Value32871 = 32871;
            public const int Value32872 = 32872;
            public const int Value32873 = 32873;
            /// <summary>
            /// This run skips 32893, 32896, 32900, 32903, 32907 and 32909, which appear only in the
            /// B-suffixed run below.
            /// </summary>
            public const int Value32884 = 32884;
            public const int Value32885 = 32885;
            public const int Value32886 = 32886;
            public const int Value32887 = 32887;
            public const int Value32888 = 32888;
            public const int Value32889 = 32889;
            public const int Value32890 = 32890;
            public const int Value32891 = 32891;
            public const int Value32892 = 32892;
            public const int Value32894 = 32894;
            public const int Value32895 = 32895;
            public const int Value32897 = 32897;
            public const int Value32898 = 32898;
            public const int Value32899 = 32899;
            public const int Value32901 = 32901;
            public const int Value32902 = 32902;
            public const int Value32904 = 32904;
            public const int Value32905 = 32905;
            public const int Value32906 = 32906;
            public const int Value32908 = 32908;
            public const int Value32910 = 32910;
            public const int Value32911 = 32911;
            public const int Value32912 = 32912;
            public const int Value32913 = 32913;
            public const int Value32914 = 32914;
            public const int Value32915 = 32915;
            public const int Value10784 = 10784;
            public const int Value10785 = 10785;
            public const int Value10786 = 10786;
            public const int Value10787 = 10787;
            public const int Value10788 = 10788;
            public const int Value10789 = 10789;
            public const int Value10790 = 10790;
            public const int Value10791 = 10791;
            public const int Value10792 = 10792;
            public const int Value10793 = 10793;
            public const int Value10794 = 10794;
            public const int Value10795 = 10795;
            public const int Value10796 = 10796;
            public const int Value10797 = 10797;
            public const int Value1G = 1;
            public const int Value1H = 1;
            public const int Value1I = 1;
            public const int Value1J = 1;
            /// <summary>
            /// Repeats 32884 to 32915 with a B suffix wherever the plain name is already taken, and
            /// adds the six values missing from the run above, so both spellings compile to the
            /// same number.
            /// </summary>
            public const int Value32884B = 32884;
            public const int Value32885B = 32885;
            public const int Value32886B = 32886;
            public const int Value32887B = 32887;
            public const int Value32888B = 32888;
            public const int Value32889B = 32889;
            public const int Value32890B = 32890;
            public const int Value32891B = 32891;
            public const int Value32892B = 32892;
            public const int Value32893 = 32893;
            public const int Value32894B = 32894;
            public const int Value32895B = 32895;
            public const int Value32896 = 32896;
            public const int Value32897B = 32897;
            public const int Value32898B = 32898;
            public const int Value32899B = 32899;
            public const int Value32900 = 32900;
            public const int Value32901B = 32901;
            public const int Value32902B = 32902;
            public const int Value32903 = 32903;
            public const int Value32904B = 32904;
            public const int Value32905B = 32905;
            public const int Value32906B = 32906;
            public const int Value32907 = 32907;
            public const int Value32908B = 32908;
            public const int Value32909 = 32909;
            public const int Value32910B = 32910;
            public const int Value32911B = 32911;
            public const int Value32912B = 32912;
            public const int Value32913B = 32913;
            public const int Value32914B = 32914;
            public const int Value32915B = 32915;
            /// <summary>
            /// Same value as Value5130, with the B suffix only keeping the name unique.
            /// </summary>
            public const int Value5130B = 5130;
            /// <summary>
            /// 32992 and 32993 come before 32984, so this block is not in numeric order, and a
            /// value is best found by its name rather than its position.
            /// </summary>
            public const int Value32992 = 32992;
            public const int Value32993 = 32993;
            public const int Value32984 = 32984;
            public const int Value32985 = 32985;
            public const int Value32986 = 32986;
            public const int Value32987 = 32987;
            public const int Value32988 = 32988;
            public const int Value32989 = 32989;
            public const int Value32990 = 32990;
            public const int Value32991 = 32991;
            public const int Value32994 = 32994;
            public const int Value32995 = 32995;
            public const int Value32996 = 32996;
            public const int Value32997 = 32997;
            public const int Value32998 = 32998;
            public const int Value32999 = 32999;
            /// <summary>
            /// Same value as Value3057.
            /// </summary>
            public const int Value3057B = 3057;
        }
    }
}
