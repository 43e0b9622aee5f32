/*
 * Signs a document with Alice's certificate through the crypto client, then runs ObreTor's
 * ConvertSignType twice through Main under Gui.Run, answering its file dialogs and success
 * message, and checks each result with the same client's GetSignType and Verify. The second run
 * starts from the detached signature the first one wrote.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Security.Tests.Support;
using Xunit;
using static Security.Tests.ObreTor.ObreTorSettings;

namespace Security.Tests.ObreTor
{
    /// <summary>
    /// The CryptoService collection shares one ServiceFixture, and xunit runs the tests of a
    /// collection one after another.
    /// </summary>
    [Collection("CryptoService")]
    public class ConvertTests
    {
        readonly ServiceFixture service;
        public ConvertTests(ServiceFixture service) { this.service = service; }

        // ConvertSignType on an attached signature writes a detached one and the data; on that detached one
        // with the data, an attached one. Each result verifies.
        [Fact]
        public void ConvertSignType_AttachedToDetachedAndBack_EachVerifies()
        {
            var settings = new ObreTorSettings(service);
            var crypto = settings.Crypto();
            string doc = settings.Doc("doc.txt", "Акт приёмки № 3"), sig = Path.Combine(settings.Dir, "doc.sig");
            string data = Path.Combine(settings.Dir, "data.txt"), detached = Path.Combine(settings.Dir, "doc_detached.sig");
            // Makes the attached signature sig, which the first conversion reads.
            crypto.Sign2(doc, sig, service.Alice.CertId, 1, 2, "", "doc.txt", 0, 0);

            // The dialogs are told apart by their titles; the data dialog is answered with the
            // path data, which the asserts below read back.
            Gui.Run(() => Main("MethodName:ConvertSignType", "FileName:" + sig),
                Gui.FileDialog("Сохранение файла отсоединенной подписи", "doc_detached.sig", null),
                Gui.FileDialog("Сохранение файла данных", "", data),
                () => Answer("Файл подписи успешно конвертирован.", DialogResult.OK));
            Assert.Equal("Detached", crypto.GetSignType(detached));
            Assert.Equal("DONE Valid", crypto.Verify(data, detached));
            // The data written out must equal the signed document byte for byte.
            Assert.Equal(File.ReadAllBytes(doc), File.ReadAllBytes(data));

            string attached = Path.Combine(settings.Dir, "doc_detached_attached.sig"), content = Path.Combine(settings.Dir, "content.txt");
            // The second run starts from the detached result and is pointed at the original
            // document as the signed data.
            Gui.Run(() => Main("MethodName:ConvertSignType", "FileName:" + detached),
                Gui.FileDialog("Укажите файл подписанных данных", "", doc),
                Gui.FileDialog("Сохранение файла присоединенной подписи", "doc_detached_attached.sig", null),
                () => Answer("Файл подписи успешно конвертирован.", DialogResult.OK));
            Assert.Equal("Attached", crypto.GetSignType(attached));
            // For an attached signature Verify takes attached"<path>" in place of a data file, and
            // the next assert finds the extracted content at that path.
            Assert.Equal("DONE Valid", crypto.Verify(attached, "attached\"" + content + "\""));
            Assert.Equal(File.ReadAllBytes(doc), File.ReadAllBytes(content));
        }
    }
}
