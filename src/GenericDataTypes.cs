using System;

namespace Brimerel.Prometheus.IoWrapper
{
    /// <summary>
    /// NONE is 0 and ends label/value arrays, so a zero-filled entry acts as a terminator. The
    /// group comments follow declaration order, with implicit values: LONG is 8, DOUBLE 11 and
    /// WCHAR_STRING 13. Inserting a member shifts every later one.
    /// </summary>
    public enum GenericDataTypes
    {
        /// <summary>
        /// Used to mark end of label/value arrays
        /// </summary>
        NONE,

        // Types for multi-byte array

        /// <summary>
        /// 1-byte character (normally an array for strings)
        /// </summary>
        CHAR,

        /// <summary>
        /// Boolean value string (True/False)
        /// </summary>
        TRUEFALSE,

        /// <summary>
        /// Boolean value string (Yes/No)
        /// </summary>
        YESNO,

        /// <summary>
        /// Boolean value string (On/Off)
        /// </summary>
        ONOFF,

        /// <summary>
        /// Unsigned character
        /// </summary>
        UCHAR,       

        /// <summary>
        /// Signed short integer
        /// </summary>
        SHORT,

        /// <summary>
        /// Unsigned short integer
        /// </summary>
        USHORT,

        // Value types from here

        /// <summary>
        /// Signed long integer (int datatype in .Net)
        /// </summary>
        LONG,

        /// <summary>
        /// Unsigned long integer (uint datatype in .Net)
        /// </summary>
        ULONG,

        /// <summary>
        /// 32-bit floating point
        /// </summary>
        FLOAT,

        /// <summary>
        /// 64-bit floating point
        /// </summary>
        DOUBLE,

        // Add specific string types for multi-byte characters

        /// <summary>
        /// 1-byte string
        /// </summary>
        CHAR_STRING,

        /// <summary>
        /// Unicode string
        /// </summary>
        WCHAR_STRING
    }
}
