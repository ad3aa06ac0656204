/*
 * Interop interface with one call passing a function number, char buffer and length.
 */
using System;
using System.Runtime.InteropServices;

namespace FTM2014
{
    [Guid("EDDFFB6A-F5AD-4bc6-811E-B333B9891E8E")]
    public interface IGenapix
    {
        Int32 genapix(Int32 func, ref char[] buf, Int32 buflen);
    }
}
