/*
 * Declares a COM-visible, IDispatch-only interface with one method that takes an integer code and
 * a dispatch object passed in and out by reference.
 */
using System;
using System.Runtime.InteropServices;

namespace ObreTor
{
    [ComVisible(true),
	Guid("76ADE826-69F0-4a71-BC25-C86D3BD00DB7"),
    System.Runtime.InteropServices.InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]	
    public interface IProfileMetadata
    {
        [DispId(1)]
        void GetParametersOptions([In] int code, [In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object profileMetadateDictionary);
    }
}
