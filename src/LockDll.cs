/*
 * Wraps a native card-encoder library so callers can read, write and cancel guest cards. Each
 * public method opens the encoder through OpenPort, calls one or two native routines, then calls
 * ClosePort, which only logs. The static field st carries native status codes between these steps,
 * and every method here overwrites it, so it holds the result of the most recent step. OpenPort
 * passes SysCode to Init as its server argument on every call, while ComPort appears only in log
 * text.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;


namespace LockDll
{
    public class LockDll
    {
        /// <summary>
        /// These replies use single quotes, which standard JSON does not allow, so a strict JSON
        /// parser rejects them.
        /// </summary>
        private const string WRITE_CARD_TRUE = "{'mode':'write','result':'ok'}";
        private const string WRITE_CARD_FAILED = "{'mode':'write','result':'failed'}";
        private const string CANCEL_CARD_TRUE = "{'mode':'cancel','result':'ok'}";
        private const string CANCEL_CARD_FAILED = "{'mode':'cancel','result':'failed'}";
        private const string READ_CARD_FAILED = "{'mode':'read','result':'failed'}";

        /// <summary>
        /// Public settings the host assigns before calling; of those read here, SysCode reaches
        /// Init and ComPort only appears in log lines.
        /// </summary>
        public static string SysCode;
        public static string HotelCode;
        public static string ComPort;
        public static string ReaderType;
        /// <summary>
        /// Each OpenPort call overwrites both IDs with fixed values; they are not derived from
        /// ComPort or ReaderType.
        /// </summary>
        private static int ReaderTypeID;
        private static int ComPortID;
        private const int DataBaseType = 0;
        private const int Brand = 1;
        private const string DllPath = "MainDll.dll";
        private const string ConfigPath = "Config.ini";
        /// <summary>
        /// Status of the last native call or OpenPort; being static, its value carries from one
        /// call into the next until overwritten.
        /// </summary>
        private static int st = 0;

        #region MainDll
        [DllImport(DllPath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        extern static int Init(int software, string server, string username, int port, int Encoder,int TMEncoder);
        [DllImport(DllPath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        extern static int EndSession();
        [DllImport(DllPath, CharSet = CharSet.Ansi)]
        extern static void ChangeUser(string name);
        /// <summary>
        /// No calling convention or CharSet is given, so the DllImport defaults apply, which on
        /// Windows match the StdCall and Ansi settings on the other imports.
        /// </summary>
        [DllImport(DllPath)]
        extern public static int NewKey(StringBuilder ROOMNO, StringBuilder GATE, StringBuilder STIME, StringBuilder GUESTNAME, StringBuilder GUESTID, int OVERFLAG, int OPENFLAG, ref int CARDNO, int Breakfast, StringBuilder str1, StringBuilder str2, StringBuilder LIFT, bool fingerflag);
        [DllImport(DllPath, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        extern static int DupKey(string room, string gate, string stime, string guestname, string guestid, int overflag, int openflag, long cardno, int Breakfast, string track1, string track2, string lift,int fingerflag);
        /// <summary>
        /// EntryPoint binds the native ReadCard export to the name Read_Card, leaving ReadCard free
        /// for the public wrapper below; the StringBuilders are output buffers sized by the caller.
        /// </summary>
        [DllImport(DllPath, EntryPoint = "ReadCard", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        extern public static int Read_Card(StringBuilder room, StringBuilder gate, StringBuilder stime, StringBuilder guestname, StringBuilder guestid, StringBuilder track1, StringBuilder track2, StringBuilder lift, ref long cardno, ref int st, ref int openflag, ref int Breakfast);
        [DllImport(DllPath, CallingConvention = CallingConvention.StdCall)]
        extern static int EraseCard(long cardno, string track1, string track2, ref int fpindex);
        #endregion

        #region 暴露函数

        /// <summary>
        /// 读宾客卡
        /// </summary>
        /// <returns>Json字符串：{'mode':'read','result':'ok','lockcode':'BBB_101'}</returns>
        public static string ReadCard()
        {
            try
            {
                StringBuilder stRoom = new StringBuilder(256);
                StringBuilder stGuestname = new StringBuilder(256);
                StringBuilder stUnused = new StringBuilder(256);
                String lockCode = "";
                long cardNo = 0;
                int sex = 0, guestcn = 0, breakfast = 0;
                // OpenPort returns only 0 or 1, so on 1 the native read is never attempted.
                st = OpenPort();
                if (st != 0) return READ_CARD_FAILED;
                // Only the room buffer and the status are used afterward; one scratch buffer is
                // passed for several outputs.
                st = Read_Card(stRoom, stUnused, stGuestname, stUnused, stUnused, stUnused, stUnused, stUnused, ref cardNo, ref sex, ref breakfast, ref guestcn);
                if (st == 0)
                {
                    // Trim removes any leading and trailing whitespace before the text is
                    // concatenated into the reply.
                    lockCode = stRoom.ToString().Trim();
                    string retJson = "{'mode':'read','result':'ok','lockcode':'" + lockCode + "'}";
                    ClosePort();
                    return retJson;
                }
            }
            catch (Exception ex)
            {
                Toolkit.WriteLog(ex.ToString());
            }
            // Reached on a read failure or an exception. The early return after a failed OpenPort
            // skips it; the success path closes the port above.
            ClosePort();
            return READ_CARD_FAILED;
        }
        /// <summary>
        /// 制作宾客卡
        /// </summary>
        /// <param name="LockCode">必填：房间号/锁号</param>
        /// <param name="BTime">必填：入住时间，如2016-09-08 12:00:00</param>
        /// <param name="ETime">必填：离店时间，如2016-09-10 12:00:00</param>
        /// <param name="isSubCard">随行卡</param>
        /// <returns>0：成功，其他失败</returns>
        public static int WriteCard(string LockCode, string BTime, string ETime, bool isSubCard)
        {
            try
            {
                // A failed OpenPort returns 1 directly, the same code the catch below sets for
                // parse errors.
                st = OpenPort();
                if (st != 0) return st;

                //处理日期
                BTime = BTime.Replace("%20", " ");
                // Only %20 is decoded, so any other escape reaches ParseExact unchanged and makes
                // it throw.
                ETime = ETime.Replace("%20", " ");
                // ParseExact throws if the text does not match the format exactly. That exception
                // is caught below, where st is set to 1 so the method reports a failure.
                DateTime tBTime = DateTime.ParseExact(BTime, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture);
                // Seconds are dropped: the 19-character input becomes 12 digits in yyyyMMddHHmm
                // form, so the begin and end times joined below give a 24-digit STIME value.
                BTime = tBTime.ToString("yyyyMMddHHmm").Trim();
                DateTime tETime = DateTime.ParseExact(ETime, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture);
                ETime = tETime.ToString("yyyyMMddHHmm").Trim();
                Toolkit.WriteLog("制宾客卡：锁号=" + LockCode + "，起始时间=" + BTime + "，结束时间=" + ETime + ",随行卡=" + isSubCard.ToString());
                int iCardNo = 0;
                int iOpenflag = 1;
                int iBreakfast = 1;
                int iOverflag = 0;
                // The lock code goes in as ROOMNO and the joined times as STIME; iCardNo is passed
                // by reference and logged afterward as the card number.
                StringBuilder stRoomCode = new StringBuilder(LockCode);
                StringBuilder stSTime = new StringBuilder(BTime + ETime);
                StringBuilder STR1 = new StringBuilder("");
                StringBuilder STR2 = new StringBuilder("");
                StringBuilder stLiftNo = new StringBuilder("01");
                StringBuilder SYSFLAG = new StringBuilder("");
                bool fingerprint = false;

                st = NewKey(stRoomCode, stLiftNo, stSTime, STR1, STR2, iOpenflag, iOverflag, ref iCardNo, iBreakfast, null, null, SYSFLAG, fingerprint);
                if (st == 0)
                {
                    Toolkit.WriteLog("制宾客卡成功,CardNo=" + iCardNo.ToString());
                }
                else
                {
                    Toolkit.WriteLog("制宾客卡失败,返回值：" + st.ToString());
                }
            }
            catch (Exception ex)
            {
                Toolkit.WriteLog("制宾客卡异常输出：" + ex.StackTrace);
                // Any exception, including a ParseExact format error, becomes the failure code 1.
                st = 1;
            }
            ClosePort();
            return st;
        }

        /// <summary>
        /// 注销卡片
        /// </summary>
        /// <returns>0：成功，其他失败</returns>
        public static int CancelCard()
        {
            try
            {
                // EraseCard needs the card number, so the card is read first; a failed read leaves
                // Read_Card's nonzero code in st, which is returned.
                st = OpenPort();
                if (st != 0) return st;
                StringBuilder stRoom = new StringBuilder(256);
                StringBuilder stGuestname = new StringBuilder(256);
                StringBuilder stUnused = new StringBuilder(256);
                long cardNo = 0;
                int sex = 0, guestcn = 0, breakfast = 0;
                st = Read_Card(stRoom, stUnused, stGuestname, stUnused, stUnused, stUnused, stUnused, stUnused, ref cardNo, ref sex, ref breakfast, ref guestcn);
                if (st == 0)
                {
                    Toolkit.WriteLog("注销读卡卡号：" + cardNo.ToString());
                    int fpindex=0;
                    // Empty track strings are passed, and fpindex is not examined after the call.
                    st = EraseCard(cardNo, "", "", ref fpindex);
                    if (st == 0)
                    {
                        Toolkit.WriteLog("注销卡成功");
                    }
                    else
                    {
                        Toolkit.WriteLog("注销卡片失败：返回值：" + st.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Toolkit.WriteLog("注销卡片异常输出：" + ex.StackTrace);
            }
            ClosePort();
            return st;
        }


        #endregion

        /// <summary>
        /// Init's own status is only logged: any nonzero result or exception gives 1, so callers
        /// never see the native code.
        /// </summary>
        private static int OpenPort()
        {
            try
            {
                ComPortID = 0;
                ReaderTypeID = 30;
                int Encoder = 0, TMEncoder = 5;
                // Presetting -1 leaves a failure value in st if Init throws before assigning it.
                st = -1;
                st = Init(ReaderTypeID, SysCode, "Interface", ComPortID, Encoder, TMEncoder);
                if (st == 0)
                {
                    Toolkit.WriteLog("打开端口：ComPort=" + ComPort + ", ReaderTypeID=" + ReaderTypeID.ToString() + ",EncoderType=" + Encoder.ToString() + ",TMEncoder=" + TMEncoder.ToString() + ", 成功！");
                    return 0;
                }
                Toolkit.WriteLog("打开端口失败：" + st.ToString());
            }
            catch (Exception ex)
            {
                Toolkit.WriteLog("打开端口异常输出：" + ex.StackTrace);
            }
            return 1;
        }

        /// <summary>
        /// No native routine is called here; it writes two log lines and always returns 0.
        /// </summary>
        private static int ClosePort()
        {
            try
            {
                Toolkit.WriteLog("关闭端口：ComPort：" + ComPort);
                Toolkit.WriteLog("关闭端口成功");
            }
            catch (Exception ex)
            {
                Toolkit.WriteLog("关闭端口异常输出：" + ex.StackTrace);
            }
            return 0;
        }

    }
}
