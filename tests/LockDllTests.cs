/*
 * Tests LockDll's write, read and cancel calls end to end, judging them by their return codes, the
 * JSON that ReadCard returns and the text added to today's log. xUnit makes a new instance for
 * each test, so the constructor resets SysCode and deletes card.txt before every test. That way no
 * test sees a card left by another.
 */
using System;
using System.IO;
using Xunit;

namespace LockDll.Tests
{
    /// <summary>
    /// Runs LockDll's calls against the stand-in encoder in stubs/. They share LockDll's static
    /// state and the card (card.txt in the working directory), so they stay in this one class.
    /// </summary>
    public class LockDllTests
    {
        private const string ReadFailed = "{'mode':'read','result':'failed'}";
        private const string Begin = "2016-09-08 12:00:00";
        private const string End = "2016-09-10 12:00:00";

        /// <summary>
        /// Each test starts with the lock system set and no card on the encoder.
        /// </summary>
        public LockDllTests()
        {
            LockDll.SysCode = "localhost";
            File.Delete("card.txt");
        }

        private static string LogText()
        {
            // Reads log/yyyyMMdd.log for today's date. A missing file counts as empty text, so
            // Contains checks fail instead of throwing.
            string path = Path.Combine("log", DateTime.Today.ToString("yyyyMMdd") + ".log");
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        [Fact]
        public void WriteThenReadGivesTheRoomsLockcodeAndLogsIt()
        {
            Assert.Equal(0, LockDll.WriteCard("101", Begin, End, false));
            // Keeping this snapshot lets the later Substring check only the text that ReadCard
            // appended.
            string log = LogText();
            // Times are logged as yyyyMMddHHmm with the seconds dropped: 2016-09-08 12:00:00
            // becomes 201609081200.
            Assert.Contains("锁号=101，起始时间=201609081200，结束时间=201609101200", log);
            Assert.Equal("{'mode':'read','result':'ok','lockcode':'101'}", LockDll.ReadCard());
            Assert.Contains("关闭端口成功", LogText().Substring(log.Length));
        }

        [Fact]
        public void CancelThenReadGivesTheReadFailedJson()
        {
            Assert.Equal(0, LockDll.WriteCard("102", Begin, End, false));
            Assert.Equal(0, LockDll.CancelCard());
            Assert.Equal(ReadFailed, LockDll.ReadCard());
        }

        [Fact]
        public void EveryCallFailsWhenInitRefuses()
        {
            Assert.Equal(0, LockDll.WriteCard("103", Begin, End, false));
            // A null SysCode makes initialisation refuse, so even the card written just before
            // reads as failed.
            LockDll.SysCode = null;
            Assert.Equal(ReadFailed, LockDll.ReadCard());
            Assert.NotEqual(0, LockDll.WriteCard("104", Begin, End, false));
            Assert.NotEqual(0, LockDll.CancelCard());
            Assert.Contains("打开端口失败", LogText());
        }

        [Fact]
        public void WriteCardFailsAndMakesNoCardForAnEmptyLockCodeOrAnUnreadableDate()
        {
            Assert.NotEqual(0, LockDll.WriteCard("", Begin, End, false));
            // A date with no time part is rejected, like the empty lock code above. Neither call
            // leaves a card, so the read fails.
            Assert.NotEqual(0, LockDll.WriteCard("105", "2016-09-08", End, false));
            Assert.Equal(ReadFailed, LockDll.ReadCard());
        }

        [Fact]
        public void CancelCardFailsWithNoCard()
        {
            Assert.NotEqual(0, LockDll.CancelCard());
        }
    }
}
