// Stand-in code, not the vendor's: the interfaces of the CommonCore data stand-in. The writers and
// the sequence reader read the data objects through their classes (Business.cs).
using System;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace BrimerelFisher.CommonCore.Data
{
    public interface IInstrumentDataAccess { }
}

namespace BrimerelFisher.CommonCore.Data.Business
{
    public interface IReaction { }
}

namespace BrimerelFisher.CommonCore.Data.Interfaces
{
    public interface IAnalogScanIndex { }
    public interface IHeaderItem { }
    public interface IMassSpecGenericHeaders { }
    public interface IMassSpecRunHeaderInfo { }
    public interface IScanEvents { }
    public interface IScanStatisticsAccess { }
    public interface IScanEvent { }
    public interface IFileHeaderUpdate { }
    public interface ISampleInformation { }

    public interface IBaseDeviceWriter
    {
        bool WriteInstrumentInfo(IInstrumentDataAccess instrumentData);
        bool WriteInstExpectedRunTime(double runtime);
        bool WriteStatusLogHeader(IHeaderItem[] headerItems);
        bool WriteInstComments(string comment1, string comment2);
    }

    public interface IAnalogDeviceWriter : IBaseDeviceWriter, IDisposable
    {
        bool WriteInstData(double[] instData, IAnalogScanIndex scanIndex);
    }

    public interface IMassSpecDeviceWriter : IDisposable
    {
        bool PrepareForRun(IInstrumentDataAccess instrumentData, IMassSpecGenericHeaders headers,
            IMassSpecRunHeaderInfo runHeaderInfo, IScanEvents methodScanEvents);
        bool WriteInstScanIndex(IScanStatisticsAccess scanIndex, IScanEvent scanEvent);
        bool WriteTuneData(byte[] data);
        bool WriteTrailerExtraData(byte[] data);
        bool WriteStatusLog(float retentionTime, byte[] data);
        bool WriteStatusLog(float retentionTime, object[] data);
        bool WriteErrorLog(float retentionTime, string message);
        bool WriteInstData(byte[] data, SpectrumPacketType packetType);
    }

    public interface IRawFileWriter : IDisposable
    {
        bool RefreshViewOfFile();
        bool StoreInstrumentMethod(string instrumentMethodPath, string[] storageNames, string[] descriptions, bool deleteMethodFile);
        bool UpdateSequenceRow(ISampleInformation sampleInformation);
        bool UpdateFileHeader(IFileHeaderUpdate fileHeader);
        string RawFileName { get; set; }
        bool SaveRawFile(bool partialSave);
    }
}
