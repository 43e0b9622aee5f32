using System;
using System.Runtime.InteropServices;

namespace ObreTor
{
    /// <summary>
    /// Late-bound IDispatch interface of ContextMenuHandler; the GUID and DispIds must stay fixed
    /// for existing COM callers.
    /// </summary>
    [ComVisible(true),
    Guid("5B0C1E5A-2F1D-4C7B-9D3E-6A4F8E2B1C07"),
    System.Runtime.InteropServices.InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IContextMenuHandler
    {
        [DispId(1)]
        bool ThrowExceptions { get; set; }
        [DispId(2)]
        void GetMenuStructure([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object menuStructureDictionary);
        [DispId(3)]
        string GetStartPath();
        [DispId(4)]
        void GetCommandString([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object menuStructureDictionary);
        [DispId(5)]
        uint GetDefaultSignCommand();
        [DispId(6)]
        uint GetDefaultAddSignCommand();
        [DispId(7)]
        uint GetDefaultCoSignCommand();
        [DispId(8)]
        uint GetDefaultVerifyCommand();
        [DispId(9)]
        uint GetDefaultEncryptCommand();
        [DispId(10)]
        uint GetDefaultDecryptCommand();
        [DispId(11)]
        uint GetDefaultSignAndEncryptCommand();
        [DispId(12)]
        uint GetDefaultDecryptAndVerifyCommand();
        [DispId(13)]
        void SignWithDefaultProfile([In] string FileName, [In] string SignFileName, [In] bool IsAttached);
        [DispId(14)]
        void VerifySignature([In] string FileName, [In] string SignFileName, [In] bool IgnoreSignatureExtension);
        [DispId(15)]
        void Encrypt([In] string FileName, [In] string ResultFileName);
        [DispId(16)]
        void Decrypt([In] string FileName, [In] string ResultFileName, [In] bool IgnoreContainerExtension);
        [DispId(17)]
        void SignAndEncrypt([In] string FileName, [In] string ResultFileName);
        [DispId(18)]
        void DecryptAndVerify([In] string EncryptedSignFileName, [In] bool IgnoreContainerExtension);
    }
}
