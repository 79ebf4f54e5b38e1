/*
 * Turns a PDF stream into a marked copy. Process checks the first five bytes for the %PDF-
 * signature and returns any other input untouched. A PDF is copied into a MemoryStream and the
 * input is closed. InsertMetadatas then writes user and device marks into that copy through the
 * container's ICorePdfDoc.
 */
using MvvmCross;
using MvvmCross.IoC;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Components.Pdf;
using CyriLia.Framework.Config;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Org.BouncyCastle.Utilities;

namespace CyriLia.Framework.Security.SocialMarks
{
    public class SocialMarkCustomStream : ICustomStreamResult
    {
        public void Dispose()
        {
        }

        /// <summary>
        /// Ownership differs by path: non-PDF input is returned as given, while PDF input is
        /// disposed here and replaced by a new MemoryStream.
        /// </summary>
        public async Task<Stream> Process(Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            var content = new byte[5];
            await stream.ReadAsync(content, 0, content.Length);
            var pdfListening = System.Text.Encoding.UTF8.GetString(content);
            if (!pdfListening.StartsWith("%PDF-", StringComparison.InvariantCulture))
            {
               return stream;
            }

            // Rewinds after the signature check so the copy includes the first five bytes.
            stream.Seek(0, SeekOrigin.Begin);
            var newStream = new MemoryStream();

            await stream.CopyToAsync(newStream)
                   .ConfigureAwait(continueOnCapturedContext: false);

            stream?.Close();
            stream?.Dispose();

            await InsertMetadatas(newStream)
                   .ConfigureAwait(continueOnCapturedContext: false);

            return newStream;
        }

        async Task InsertMetadatas(Stream stream) {


            var t_authService = Mvx.IoCProvider.Resolve<IAuthService>();
            var t_deviceInfo = Mvx.IoCProvider.Resolve<IDeviceInfo>();
            var t_configManager = Mvx.IoCProvider.Resolve<IConfigManager>();
            var t_cryptoService = Mvx.IoCProvider.Resolve<ICryptoService>();

            // With no active level, the user id falls back to "1".
            var levelModel = await t_authService.ActiveLevel();

            var udid = t_deviceInfo.Udid;
            var customKey = await t_configManager.GetValue<string>(ConfigType.SocialMarkIdentifier, true);
            var customValue = levelModel?.UserId??"1";

            // Reversed device id, so "ABC123" becomes "321CBA"; it is stored under the Adobe
            // Compiler metadata entry.
            var reverseInput = new string(udid.ToCharArray().Reverse().ToArray());
            var customContent = customKey + "-revisão:" + customValue;

            var metadata = new Dictionary<string, object>()
            {
                {customKey,"revision:"+(levelModel?.UserId??"1")+".2"},
                 {"adobe compile",reverseInput}
            };

            var jsonContent = Newtonsoft.Json.JsonConvert.SerializeObject(metadata);
            var key = t_cryptoService.AesKeyFromString(MD5.Hash("#PDF#"));

            var bp = Encoding.UTF8.GetBytes(jsonContent);

            // CopyToAsync left the copy positioned at its end, so it is rewound before the PDF
            // library reads it.
            stream.Seek(0, SeekOrigin.Begin);

            var document = Mvx.IoCProvider.Resolve<ICorePdfDoc>();

            // A document that cannot be opened leaves the copy unmarked, and Process still returns
            // that copy.
            if (!document.OpenDocument(stream, false))
            {

                return;
            }

            // The other marks are written and the document saved only when this first entry is
            // accepted; for user id 42 the version becomes 0.42.
            if (await document.AddMetadata("Adobe Compiler", reverseInput))
            {
                await document.AddMetadata("Version", "0." + customValue);

                using (var page = document.GetPage(0))
                {
                    try
                    {
                        await page.AssignContent(customContent);
                        await page.InsertContentRandomPosition(customContent);
                        // Throws when there is no active level or the id is not numeric; the catch
                        // reports it as an error message, and the document is still saved.
                        var customValueNumber = int.Parse(levelModel.UserId);
                        await page.AssignContentWithDots(customValueNumber);
                    }
                    catch (Exception ex)
                    {
                       IxvelioSystemMessage.Create(SystemMessageType.Error, ex).Send();
                    }
                }

                await document.Save().ConfigureAwait(false);
            }

            document?.Dispose();
        }
    }
}
