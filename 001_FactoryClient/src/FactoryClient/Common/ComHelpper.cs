/*
 * Wraps one SerialPort for talking to a device. InitCom builds and opens the port, with 115200
 * baud, 8 data bits, no parity and RTS handshake by default. SendData writes strings to the port.
 * Replies come back either pushed through callBack from the DataReceived event or pulled with
 * ReadCom. Both paths drain the same receive buffer, so whichever runs first gets the bytes.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace FactoryClient
{
    public class ComHelpper
    {
        SerialPort sp;
        public delegate void ReceivedCallBack(string Msg);
        /// <summary>
        /// Called on the serial port's event thread, not the UI thread, with the text read at that
        /// moment.
        /// </summary>
        public ReceivedCallBack callBack;//引用回调方法
        /// <summary>
        /// Milliseconds ReadCom waits before reading, 200 by default.
        /// </summary>
        private int _speed = 200;
        private int BaudRate = 115200;
        #region 调用
        /// <summary>
        /// 打开串口连接设备（默认波特率、休眠时间）
        /// </summary>
        /// <param name="PortName">串口号</param>
        /// <returns>是否操作成功</returns>
        public bool InitCom(string PortName)
        {
            return InitCom(PortName, BaudRate, _speed);
        }

        /// <summary>    
        /// 打开串口连接设备（自定义波特率）    
        /// </summary>    
        /// <param name="PortName">串口号</param>    
        /// <param name="BaudRate">波特率</param>    
        /// <param name="Speed">未使用</param>    
        /// <returns>是否操作成功</returns>    
        public bool InitCom(string PortName, int BaudRate, int Speed)
        {
            try
            {
                // The port is built only once; later calls reuse it, so a different PortName or
                // BaudRate passed afterward has no effect.
                if (sp == null)
                {
                    //初始化SerialPort对象
                    sp = new SerialPort(PortName, BaudRate, Parity.None, 8);
                    //定义DataReceived事件，当串口收到数据后触发事件
                    sp.DataReceived += new SerialDataReceivedEventHandler(sp_DataReceived);
                    // DataReceived is raised once 10 or more bytes are waiting in the buffer.
                    sp.ReceivedBytesThreshold = 10;//DataReceived的字符数
                    sp.Handshake = Handshake.RequestToSend;
                    sp.Parity = Parity.None;
                    sp.ReadTimeout = 600;
                    sp.WriteTimeout = 600;
                }
                if (!sp.IsOpen)
                {
                    sp.Open();
                }
                return true;
            }
            catch (Exception)
            {
                // Any failure, such as a missing or busy port, is reported only as false.
                return false;
            }
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="data"></param>
        public void SendData(string data)
        {
            // InitCom must have created the port first; while it is closed, the data is dropped
            // without notice.
            if (sp.IsOpen)
            {
                sp.Write(data);
            }
        }

        /// <summary>
        /// 串口数据返回接收
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sp_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort spTemp = (SerialPort)sender;
            // ReadExisting returns only what has arrived so far, so one device reply can reach
            // callBack split over several calls.
            string recived=spTemp.ReadExisting();//一次性读取字符串
            if (callBack != null) callBack(recived);
        }

        /// <summary>
        /// 等待后读取串口缓冲区中的数据
        /// </summary>
        /// <returns>串口未打开返回空字符串；否则返回按UTF8解码的读取内容</returns>
        public string ReadCom()
        {
            if (sp.IsOpen)
            {
                // The wait gives a full reply time to arrive before BytesToRead is sampled.
                Thread.Sleep(_speed);
                string strRead = "";
                byte[] bytes = new byte[sp.BytesToRead];
                sp.Read(bytes, 0, bytes.Length);//把整帧数据接收完再解析
                strRead = Encoding.UTF8.GetString(bytes);
                return strRead;
            }
            else return "";
        }
        #endregion

        #region 补充
        /// <summary>    
        /// 释放资源    
        /// </summary>
        public void Dispose()
        {
            if (sp != null && sp.IsOpen)
            {
                // sp is kept, so a later InitCom reopens the same port object with its old
                // settings.
                sp.Close();
            }
        }
        #endregion

    }
}
