// Stand-in for the instrument maker's data extraction library (not served by any registry).
// It reads the .brml layout described in the README; only the members that Brml2Topas calls.
namespace BrukerAXS.Common.DataExtraction
{
    using System.Xml.Linq;

    /// <summary>
    /// One InfoData element of the file (an optic, the tube or a detector) and its parameters.
    /// </summary>
    public class InfoDataReader
    {
        private readonly XElement element;

        internal InfoDataReader(XElement element)
        {
            this.element = element;
        }

        public string VisibleName
        {
            get { return (string)this.element.Attribute("VisibleName"); }
        }

        /// <summary>
        /// The child element of that name, or null where there is none.
        /// </summary>
        public InfoDataParameter Parameter(string name)
        {
            XElement parameter = this.element.Element(name);
            return parameter == null ? null : new InfoDataParameter(parameter);
        }

        public class InfoDataParameter
        {
            internal InfoDataParameter(XElement parameter)
            {
                this.Value = (string)parameter.Attribute("Value") ?? parameter.Value;
                this.Unit = (string)parameter.Attribute("Unit") ?? string.Empty;
            }

            public string Value { get; }

            public string Unit { get; }

            /// <summary>
            /// Value read with the invariant culture; NaN where it is not a number.
            /// </summary>
            public double ValueAsDouble
            {
                get { return ScanInfo.ReadNumber(this.Value); }
            }
        }
    }
}
