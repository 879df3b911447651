/*
 * xUnit tests that pin the observable behaviour of the EvnoLin.Common helpers: conversion
 * defaults, file and XML output, string and image utilities, and configuration storage. Tests that
 * touch disk write into fresh temp folders from NewDir. The one test that edits the host's
 * configuration file restores its saved text in a finally block. Expected values are fixed
 * literals, so each assertion documents one concrete input and output.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using EvnoLin.Common;
using Xunit;

namespace EvnoLin.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// Each call gives a test its own empty folder under the temp path, named by a dashless
        /// GUID, so tests never share files.
        /// </summary>
        static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void DataConverter_DefaultsOnBadInputAndDBNull()
        {
            Assert.True(DataConverter.ToBool((object)"Yes"));
            Assert.True(DataConverter.ToBool((object)1));
            Assert.False(DataConverter.ToBool((object)DBNull.Value));
            Assert.Equal("缺省", DataConverter.ToString(DBNull.Value, "缺省"));
            Assert.Null(DataConverter.ToDate((object)"不是日期"));
            Assert.Equal(new DateTime(2020, 1, 2), DataConverter.ToDate((object)"2020-01-02"));
            // Unconvertible text falls back to the type's zero, or to the given default as in
            // ToDecimal("x", 2.5m), which gives 2.5.
            Assert.Equal(0m, DataConverter.ToDecimal((object)"abc"));
            Assert.Equal(2.5m, DataConverter.ToDecimal("x", 2.5m));
            Assert.Equal(0.0, DataConverter.ToDouble((object)DBNull.Value));
            Assert.Equal(1.5f, DataConverter.ToFloat((object)"1.5"));
            Assert.Equal(0, DataConverter.ToInt((object)"12a"));
            Assert.Equal(7, DataConverter.ToInt((object)DBNull.Value, 7));
            Assert.Equal(1, DataConverter.ToInt(true));
            // false yields 0, not the default 9: the default replaces only values that cannot be
            // converted.
            Assert.Equal(0, DataConverter.ToInt(false, 9));
            // The expected currency text assumes a comma group separator and a dot decimal, so the
            // culture is pinned to invariant and restored even if an assertion fails.
            CultureInfo old = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // 1234.5 is expected with grouped thousands and two decimals; passing false
                // returns the number as given.
                Assert.Equal("1,234.50", DataConverter.FormatCurrency("1234.5"));
                Assert.Equal("1234.5", DataConverter.FormatCurrency("1234.5", false));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = old;
            }
            // Only the first two parts of an IPv4 address are kept. Null gives an empty string,
            // and an IPv6 address such as ::1 is fully masked.
            Assert.Equal("10.20.*.*", DataConverter.FormatIPString("10.20.30.40"));
            Assert.Equal("", DataConverter.FormatIPString(null));
            Assert.Equal("*.*.*.*", DataConverter.FormatIPString("::1"));
        }

        [Fact]
        public void FileHelper_WritesReadsAndLists()
        {
            string dir = NewDir();
            string file = Path.Combine(dir, "a.txt");
            // CreateFile appends rather than overwrites, so two calls leave two lines, each ending
            // in Environment.NewLine.
            FileHelper.CreateFile(file, "第一行");
            FileHelper.CreateFile(file, "第二行");
            Assert.Equal(new object[] { "第一行", "第二行" }, FileHelper.ReadFileToList(file).ToArray());
            Assert.Equal("第一行" + Environment.NewLine + "第二行" + Environment.NewLine, FileHelper.ReadFileToString(file));
            // A missing file reads as an empty list or an empty string instead of throwing.
            Assert.Empty(FileHelper.ReadFileToList(Path.Combine(dir, "none.txt")));
            Assert.Equal("", FileHelper.ReadFileToString(Path.Combine(dir, "none.txt")));

            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllText(Path.Combine(dir, "sub", "b.log"), "");
            File.WriteAllText(Path.Combine(dir, "sub", "c.txt"), "");
            File.WriteAllText(Path.Combine(dir, "sub", "README"), "");
            // The listing recurses into sub, so a.txt plus three files there make 4. The .txt
            // filter keeps a.txt and c.txt in that order and drops README, which has no extension.
            Assert.Equal(4, FileHelper.GetFileListUnderDirectory(dir).Count);
            Assert.Equal(new[] { "a.txt", "c.txt" }, FileHelper.GetFileListUnderDirectory(dir, ".txt").ConvertAll(f => f.Name).ToArray());
        }

        [Fact]
        public void Function_StringsHashesRandomAndImages()
        {
            Assert.Equal("abc", Function.CutString("abc", 3));
            Assert.Equal("abc...", Function.CutString("abcdef", 3));
            // A Chinese character counts as two units: a limit of 6 keeps three characters and
            // appends "...". 中文 (4 units) fits in 5 unchanged, and a中文 with limit 2 keeps only
            // "a".
            Assert.Equal("中华人...", Function.CutString("中华人民共和国", 6));
            Assert.Equal("中文", Function.CutString("中文", 5));
            Assert.Equal("a...", Function.CutString("a中文", 2));
            // Fixing the digest of mixed Chinese and ASCII text also fixes which text encoding
            // GetMD5 hashes.
            Assert.Equal("ebef11822aaf0ae4e960c880640587d2", Function.GetMD5("中文abc"));
            // 36 characters is the dashed GUID form: 32 hex digits and 4 dashes.
            Assert.Equal(36, Function.getGUID().Length);
            for (int i = 0; i < 50; i++)
            {
                int n = Function.GetRandom(5, 8);
                // The upper bound is exclusive, so GetRandom(5, 8) stays within 5 to 7. Equal
                // bounds return that value, and a minimum above the maximum throws.
                Assert.InRange(n, 5, 7);
            }
            Assert.Equal(3, Function.GetRandom(3, 3));
            Assert.Throws<ArgumentOutOfRangeException>(() => Function.GetRandom(9, 1));
            // Tags are removed whatever their case, attributes or self-closing form, and no space
            // is inserted where they were.
            Assert.Equal("标题正文", Function.HtmlToText("<h1 class=\"t\">标题</h1><BR/>正文"));
            Assert.Null(Function.ExcelToDataSet("noextension"));

            // The check image for four digits is 60 by 20 pixels. The test only requires some dark
            // drawing, meaning at least one pixel with red below 128.
            using (Bitmap img = Function.MakeValidateIDImg("1234"))
            {
                Assert.Equal(new Size(60, 20), img.Size);
                bool dark = false;
                for (int x = 0; x < img.Width; x++)
                    for (int y = 0; y < img.Height; y++)
                        dark |= img.GetPixel(x, y).R < 128;
                Assert.True(dark);
            }
        }

        [Fact]
        public void XMLWrite_Gb18030WithCDataAndString()
        {
            string file = Path.Combine(NewDir(), "a.xml");
            using (XmlTextWriter xtw = XMLWrite.getXmlTextWriter(file))
            {
                xtw.WriteStartDocument();
                xtw.WriteStartElement("root");
                XMLWrite.writeXmlElement(xtw, "c", "<条码>", XmlElementType.CDATA);
                XMLWrite.writeXmlElement(xtw, "s", "箱码&1", XmlElementType.String);
                xtw.WriteEndElement();
            }
            string raw = File.ReadAllText(file, System.Text.Encoding.GetEncoding("gb18030"));
            // Upper-casing makes the check independent of how the encoding name is cased in the
            // XML declaration.
            Assert.Contains("ENCODING=\"GB18030\"", raw.ToUpperInvariant());
            // CDATA keeps the angle brackets literally in the file. The String element's ampersand
            // must still read back unchanged through XmlDocument.
            Assert.Contains("<![CDATA[<条码>]]>", raw);
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            Assert.Equal("<条码>", doc.SelectSingleNode("/root/c").InnerText);
            Assert.Equal("箱码&1", doc.SelectSingleNode("/root/s").InnerText);
        }

        [Fact]
        public void ImageDeal_NewImageFitsAndCentres()
        {
            using (Bitmap src = new Bitmap(200, 100))
            {
                using (Graphics g = Graphics.FromImage(src)) g.Clear(Color.Red);
                // A 200 by 100 red source fitted into 100 by 100 is expected at 100 by 50, centred
                // at y 25 to 74, so y 10 and y 90 stay white.
                using (Bitmap img = (Bitmap)ImageDeal.NewImage(src, 100, 100))
                {
                    Assert.Equal(new Size(100, 100), img.Size);
                    Assert.Equal(Color.White.ToArgb(), img.GetPixel(50, 10).ToArgb());
                    Assert.True(img.GetPixel(50, 50).R > 200 && img.GetPixel(50, 50).G < 50);
                    Assert.Equal(Color.White.ToArgb(), img.GetPixel(50, 90).ToArgb());
                }
                // Into 100 by 20 the height limits it to 40 by 20, centred at x 30 to 69, so x 10
                // is white and x 50 red.
                using (Bitmap img = (Bitmap)ImageDeal.NewImage(src, 100, 20))
                {
                    Assert.Equal(Color.White.ToArgb(), img.GetPixel(10, 10).ToArgb());
                    Assert.True(img.GetPixel(50, 10).R > 200 && img.GetPixel(50, 10).G < 50);
                }
            }
        }

        /// <summary>
        /// When both target sides are set, the output has exactly that size. A zero side is derived
        /// from the other side's ratio: 400 by 200 with width 0 and height 100 gives 200 by 100. An
        /// image already within bounds, such as 50 by 40, keeps its size.
        /// </summary>
        [Theory]
        [InlineData(400, 200, 100, 100, 100, 100)]
        [InlineData(200, 400, 100, 100, 100, 100)]
        [InlineData(400, 200, 0, 100, 200, 100)]
        [InlineData(400, 200, 100, 0, 100, 50)]
        [InlineData(50, 40, 100, 100, 50, 40)]
        public void ImageDeal_AdjustPhotoSizes(int w, int h, int toW, int toH, int expW, int expH)
        {
            string dir = NewDir();
            string src = Path.Combine(dir, "src.png");
            string dst = Path.Combine(dir, "dst.jpg");
            using (Bitmap b = new Bitmap(w, h)) b.Save(src, ImageFormat.Png);
            ImageDeal.AdjustPhoto(src, dst, toW, toH);
            using (Image img = Image.FromFile(dst))
            {
                Assert.Equal(new Size(expW, expH), img.Size);
                // Only resized outputs must be JPEG; the format of an image left at its own size
                // is not asserted.
                if (expW != w) Assert.Equal(ImageFormat.Jpeg, img.RawFormat);
            }
        }

        [Fact]
        public void ConfigHelper_AppSettingAndRunKeys()
        {
            // SaveAppSetting edits the test host's real configuration file, so its text is saved
            // first and written back in finally for later tests.
            string cfg = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            string before = File.ReadAllText(cfg);
            try
            {
                ConfigHelper.SaveAppSetting("TestKey", "新值");
                XmlDocument doc = new XmlDocument();
                doc.Load(cfg);
                Assert.Equal("新值", doc.SelectSingleNode("/configuration/appSettings/add[@key='TestKey']/@value").Value);
            }
            finally
            {
                File.WriteAllText(cfg, before);
            }

            // A GUID-suffixed name keeps the test from touching any existing key.
            string name = "EvnoLinTest" + Guid.NewGuid().ToString("N");
            Assert.True(ConfigHelper.WriteKey(name, "/opt/app.exe"));
            // The lowercased name still finds the key, so lookups ignore case.
            Assert.True(ConfigHelper.IsExistKey(name.ToLower()));
            Assert.Equal("/opt/app.exe", ConfigHelper.ReadKey(name));
            ConfigHelper.DeleteKey(name);
            Assert.False(ConfigHelper.IsExistKey(name));
            // After deletion ReadKey returns the string "0", not null or an empty string.
            Assert.Equal("0", ConfigHelper.ReadKey(name));
        }
    }
}
