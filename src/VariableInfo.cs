/*
 * Holds a ReservedMode kind and three freely settable strings, Name, Label and Value, with Value
 * stored in content, plus two factory methods.
 */
using System;

namespace Acoustics
{
    public class VariableInfo
    {
        /// <summary>
        /// A parameterless instance starts with kind Second and empty strings, the same as
        /// CreateNamed(""), whereas CreateDefault uses kind First.
        /// </summary>
        private ReservedMode kind = ReservedMode.Second;
        private string name = "", label = "", content = "";

        public VariableInfo() { }

        /// <summary>
        /// Assigns through the setters, which store null as given.
        /// </summary>
        public VariableInfo(ReservedMode kind, String name, String label, String value)
        {
            Kind = kind;
            Name = name;
            Label = label;
            Value = value;
        }

        public ReservedMode Kind
        {
            get { return kind; }
            set { kind = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public string Label
        {
            get { return label; }
            set { label = value; }
        }
        public string Value
        {
            get { return content; }
            set { content = value; }
        }

        public static VariableInfo CreateNamed(string label)
        {
            return new VariableInfo(ReservedMode.Second, "", label, "");
        }

        public static VariableInfo CreateDefault()
        {
            return new VariableInfo(ReservedMode.First, "", "", "");
        }
    }
}
