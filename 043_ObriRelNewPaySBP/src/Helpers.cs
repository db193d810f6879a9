/*
 * Formats the local standard UTC offset as a GMT label, hashes a string to lowercase SHA-256 hex,
 * and renders text as a Base64 PNG QR code of the configured square size.
 */
using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ObriRel.NewPaySBP.Properties;
using ZXing;
using ZXing.QrCode;


namespace ObriRel.NewPaySBP
{
    class Helpers
    {
        internal static string GetTimeZone() 
        {
            // BaseUtcOffset ignores daylight saving, so an offset of +03:00 yields "GMT+03:00" all
            // year.
            string offset = TimeZoneInfo.Local.BaseUtcOffset.ToString(@"hh\:mm");
            return "GMT" + (offset.StartsWith("-") ? "" : "+") + offset;
        }

        internal static string GetHex(string s) 
        {
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            byte[] hash = SHA256.Create().ComputeHash(bytes);
            StringBuilder builder = new StringBuilder(hash.Length * 2);
            // Each of the 32 hash bytes becomes two hex digits, giving a 64-character string.
            foreach (byte b in hash) 
            {
                builder.AppendFormat("{0:X2}", b);
            }
            return builder.ToString().ToLower();
        }

        internal static string GetQrBase64(string qr) 
        {
            var writer = new BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
            };            
            var bitMap = writer.Write(qr);
            // Rescales the generated code to QrSize pixels per side.
            bitMap = new Bitmap(bitMap, new Size(Settings.Default.QrSize, Settings.Default.QrSize));
            string base64 = string.Empty;

            using (MemoryStream ms = new MemoryStream())
            {
                bitMap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                base64 = Convert.ToBase64String(ms.ToArray());
            }
            return base64;
        }
    }
}
