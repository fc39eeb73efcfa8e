/*
 * File header fields that a raw file writer applies through UpdateFileHeader.
 */
namespace Brimerel.Prometheus.IoWrapper
{
    public interface IwFileHeader
    {
        string WhoCreatedId { get; set; }

        string WhoCreatedLogon { get; set; }

        string FileDescription { get; set; }

        object GetObject();
    }
}
