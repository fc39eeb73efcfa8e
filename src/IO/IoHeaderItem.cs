/*
 * A settable description of one header column, holding its label, data type, string length or
 * precision and a notation flag; GetObject returns the instance.
 */
namespace Brimerel.Prometheus.IoWrapper.IO
{
    internal class IoHeaderItem : IwHeaderItem
    {
        public string Label { get; set; }
        public GenericDataTypes DataType { get; set; }
        public int StringLengthOrPrecision { get; set; }
        public bool IsScientificNotation { get; set; }

        /// <inheritdoc />
        public object GetObject()
        {
            return this;
        }
    }
}
