/*
 * Gathers unrelated helpers: byte-length truncation of text, GUID and MD5 strings, random
 * integers, removal of HTML tags, reading the first Excel sheet into a DataSet, and drawing a
 * small captcha image. Each method is static and independent, with no shared state, so they can be
 * called in any order. The truncation and MD5 helpers measure and encode text as GB2312, in which
 * one Chinese character takes two bytes.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Drawing.Imaging;

namespace EvnoLin.Common
{
    /// <summary>
    /// Function 的摘要说明。
    /// </summary>
    public class Function
    {
        /// <summary>
        /// 按字节截字符串
        /// </summary>
        /// <param name="str">原字符串</param>
        /// <param name="maxlen">字节长度[一个汉字2个字节]</param>
        /// <returns>截取后的字符串</returns>
        public static string CutString(string str, int maxlen)
        {
            // Text that fits in maxlen GB2312 bytes is returned unchanged, with no ellipsis added.
            Int32 size = Encoding.GetEncoding("gb2312").GetByteCount(str);
            string newStr = string.Empty;
            if (size <= maxlen)
            {
                return str;
            }
            else
            {
                int sLen = 0;

                char[] chrStr = str.ToCharArray();
                int i = 0;
                // Example with maxlen 5 and text "ab" plus two Chinese characters: a, b and the
                // first character bring sLen to 4, the second would reach 6, so the loop stops and
                // returns "ab", that character and "...".
                while (sLen < maxlen)
                {
                    if (Encoding.GetEncoding("gb2312").GetByteCount(chrStr[i].ToString()) == 2)
                    {
                        if (sLen + 2 > maxlen)
                        {
                            break;
                        }
                        newStr += chrStr[i];
                        sLen += 2;
                    }
                    else
                    {
                        newStr += chrStr[i];
                        sLen++;
                    }

                    i++;
                }

                // The "..." is appended after truncation, so the result is three characters longer
                // than maxlen allows.
                return newStr + "...";
            }
        }

        /// <summary>
        /// 获取GUID
        /// </summary>
        public static string getGUID()
        {
            Guid guid = Guid.NewGuid();
            return guid.ToString();
        }

        /// <summary>
        /// MD5 32位加密
        /// </summary>
        /// <param name="str">要加密的字符串</param>
        public static string GetMD5(string str)
        {
            MD5CryptoServiceProvider md5CSP = new MD5CryptoServiceProvider();
            // Hashing the GB2312 bytes means the same text gives a different hash than a UTF-8
            // hash would whenever it contains non-ASCII characters.
            byte[] buffer = md5CSP.ComputeHash(Encoding.GetEncoding("gb2312").GetBytes(str));
            StringBuilder sb = new StringBuilder(32);

            int i;
            for (i = 0; i < buffer.Length; ++i)
            {
                // Each byte becomes two lower-case hex digits, giving 32 characters for the
                // 16-byte hash.
                sb.Append(buffer[i].ToString("x").PadLeft(2, '0'));
            }

            return sb.ToString();
        }


        /// <summary>
        /// 取指定范围内的随机数
        /// </summary>
        public static int GetRandom(int minNum, int maxNum)
        {
            if (minNum > maxNum)
                throw new ArgumentOutOfRangeException("minNum");

            // The range is computed in long so that maxNum minus minNum cannot overflow Int32.
            long range = (long)maxNum - minNum;
            if (range == 0)
                return minNum;

            byte[] buffer = new byte[8];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(buffer);
            }
            ulong value = BitConverter.ToUInt64(buffer, 0);
            // The remainder lies between 0 and range minus 1, so maxNum itself is never returned:
            // minNum 1 and maxNum 10 give 1 to 9.
            return (int)(minNum + (long)(value % (ulong)range));
        }

        /// <summary>
        /// 过滤掉html代码
        /// </summary>
        public static string HtmlToText(string str)
        {
            // Matches opening tags that start with a letter and closing tags; the text between
            // tags stays, and comments or doctypes, which start with "!", are left in.
            string pattern = "(<[a-z]+[^>]*>)|(</[a-z\\d]+>)";
            return Regex.Replace(str, pattern, "", RegexOptions.IgnoreCase);

        }


        /// <summary>
        /// Excel读取到数据集
        /// </summary>
        /// <param name="filename">Excel路径</param>
        /// <returns>返回数据集</returns>
        public static DataSet ExcelToDataSet(string filename)
        {
            DataSet ds;
            string ConnectionString;
            string Extension = Path.GetExtension(filename);

            if (string.IsNullOrEmpty(Extension))
                return null;

            OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder();
            builder.DataSource = filename;
            // The comparison is case-sensitive, so ".XLS" or any other extension uses the ACE
            // provider instead of Jet.
            if (Extension==".xls")
            {
                builder.Provider = "Microsoft.Jet.OLEDB.4.0";
                // HDR=YES takes the first row as column names; IMEX=1 makes mixed-type columns
                // read as text.
                builder["Extended Properties"] = "Excel 8.0;HDR=YES;IMEX=1";
            }
            else
            {
                builder.Provider = "Microsoft.ACE.OLEDB.12.0";
                builder["Extended Properties"] = "Excel 12.0;HDR=YES;IMEX=1";
            }
            ConnectionString = builder.ConnectionString;

            using (OleDbConnection conn = new OleDbConnection(ConnectionString))
            {
                // Only a sheet named Sheet1 is read; a workbook without it fails when the query
                // runs.
                string strExcel = " SELECT * FROM [Sheet1$]";
                conn.Open();
                OleDbDataAdapter command = new OleDbDataAdapter(strExcel, conn);
                ds = new DataSet();
                command.Fill(ds);
                conn.Close();
            }

            return ds;
        }

        /// <summary>
        /// 图片验证码
        /// </summary>
        public static System.Drawing.Bitmap MakeValidateIDImg(string VID)
        {
            // The bitmap is 60 by 20 pixels, so a long code is clipped at the edges; the caller
            // owns and must dispose the returned image.
            Bitmap img = new Bitmap(60, 20, PixelFormat.Format24bppRgb);
            Graphics g = Graphics.FromImage(img);
            g.Clear(Color.White);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            Font font = new Font("Verdana", 12, FontStyle.Bold, GraphicsUnit.Pixel);
            Brush br = new SolidBrush(Color.Black);

            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.FormatFlags = StringFormatFlags.LineLimit;
            format.LineAlignment = StringAlignment.Near;
            format.Trimming = StringTrimming.None;

            g.DrawString(VID, font, br, RectangleF.FromLTRB(0f, 2f, 60f, 20f), format);
            format.Dispose();
            br.Dispose();
            font.Dispose();
            g.Dispose();

            return img;
        }
    }
}
