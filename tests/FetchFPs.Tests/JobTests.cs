using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Widget;
using Com.Integratedbiometrics.Ibscanultimate;
using FetchFPs;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FetchFPs.Tests
{
    // Each job of DESIGN.md as a user does it from the phone, on a phone and folders of its own
    public class JobTests : IDisposable
    {
        private readonly string m_sRoot = Directory.CreateTempSubdirectory("fetchfps").FullName;
        private readonly string m_sFilesDir;
        private readonly string m_sFioDir;

        public JobTests()
        {
            m_sFilesDir = Path.Combine(m_sRoot, "files");
            m_sFioDir = Path.Combine(m_sRoot, "fio");
            Environment.SetEnvironmentVariable("PHONE_FILES", m_sFilesDir);
            Environment.SetEnvironmentVariable("FIO_DIR", m_sFioDir);
            // Unplug then Plug leaves a scanner connected at the start of every test, even after a
            // test that unplugged it.
            IBScan.Unplug();
            IBScan.Plug();
            Phone.Launch(typeof(MainActivity).Assembly);
        }

        public void Dispose()
        {
            Directory.Delete(m_sRoot, true);
        }

        /// <summary>
        /// Writes a binary PGM, 6 wide, 4 high, max 255, whose pixel i is i*10+seed, places it and
        /// runs queued work so the app takes the capture; seed 1 gives 1, 11, … 231, and seeds up
        /// to 25 keep every value within a byte.
        /// </summary>
        private byte[] Finger(int iSeed)
        {
            byte[] pixels = Enumerable.Range(0, 6 * 4).Select(i => (byte)(i * 10 + iSeed)).ToArray();
            string sFile = Path.Combine(m_sRoot, "print" + iSeed + ".pgm");
            File.WriteAllBytes(sFile, Encoding.ASCII.GetBytes("P5\n6 4\n255\n").Concat(pixels).ToArray());
            IBScan.PlaceFinger(sFile);
            Phone.RunQueue();
            return pixels;
        }

        private static string Text(string sView)
        {
            return ((TextView)Phone.Find(sView)).Text;
        }

        private string Prefix => Text("txtFilePrefix");

        private static byte[] Pixels(string sFile)
        {
            using (Image<L8> oPng = Image.Load<L8>(sFile))
            {
                byte[] pixels = new byte[oPng.Width * oPng.Height];
                oPng.CopyPixelDataTo(pixels);
                return pixels;
            }
        }

        private string[] Sent => Directory.Exists(m_sFioDir) ? Directory.GetFiles(m_sFioDir).Select(Path.GetFileName).ToArray() : new string[0];

        [Fact]
        public void Job01_OpenShowsFilePrefixOfNowAndCaptureOne()
        {
            DateTime dNow = DateTime.Now;
            // The prefix is the launch time plus an underscore; up to two seconds back are
            // accepted for the time between launch and this check.
            Assert.Contains(Prefix, new[] { dNow, dNow.AddSeconds(-1), dNow.AddSeconds(-2) }.Select(d => d.ToString("yyyyMMddhhmmss") + "_"));
            Assert.True(Phone.Find("btnCaptureOne").Enabled);
        }

        [Fact]
        public void Job02_CaptureOneSendsThePrintToFio()
        {
            string sPrefix = Prefix;
            Phone.Tap("btnCaptureOne");
            Assert.Equal("Place finger on scanner", Text("txtInstructionsFPCapture"));
            byte[] print = Finger(1);
            Assert.Equal("Click OK to accept", Text("txtInstructionsFPCapture"));
            Phone.Tap("btnOKFPCapture");

            Assert.IsType<MainActivity>(Phone.Top);
            // The sent name is the prefix plus the finger's two-letter code, RT for the default
            // Right Thumb; the app's files folder also gets a BMP and a WSQ.
            Assert.Equal(print, Pixels(Path.Combine(m_sFioDir, sPrefix + "RT.BMP")));
            Assert.Equal(print, Pixels(Path.Combine(m_sFilesDir, "EmailFPs_fp1.BMP")));
            Assert.True(File.Exists(Path.Combine(m_sFilesDir, "EmailFPs_fp1.WSQ")));
        }

        [Fact]
        public void Job03_FingerChosenInTheListNamesTheFile()
        {
            Phone.Tap("btnCaptureOne");
            Assert.Contains("of [Right Thumb, Right Index, Right Middle, Right Ring, Right Little, Left Thumb, Left Index, Left Middle, Left Ring, Left Little]", Phone.Screen());
            // Position 9 of the listed fingers is Left Little, so the sent name ends in LL.
            Phone.Select("spinFingerFPCapture", 9);
            Finger(1);
            Phone.Tap("btnOKFPCapture");

            Assert.Equal(new[] { Prefix + "LL.BMP" }, Sent);
        }

        [Fact]
        public void Job04_CaptureAgainSendsTheNewerPrint()
        {
            Phone.Tap("btnCaptureOne");
            Finger(1);
            Phone.Tap("btnCaptureFPCapture");
            Assert.Equal("Place finger on scanner", Text("txtInstructionsFPCapture"));
            byte[] print = Finger(2);
            Phone.Tap("btnOKFPCapture");

            // The sent file holds the second print's pixels, under the same name the first would
            // have had.
            Assert.Equal(print, Pixels(Path.Combine(m_sFioDir, Prefix + "RT.BMP")));
        }

        [Fact]
        public void Job05_PreviewShowsTheCapturedPrintUntilTapOrUp()
        {
            Phone.Tap("btnCaptureOne");
            Finger(1);
            Phone.Tap("imgPreviewFPCapture");
            // The preview screen is titled with the finger and shows the 6x4 image; carriage
            // returns are dropped so line endings do not matter.
            Assert.StartsWith("== FetchFPs - Right Thumb ==\nimgImage ImageView 6x4", Phone.Screen().Replace("\r", ""));
            Phone.Tap("imgImage");
            Assert.IsType<ScannerCaptureIBActivity>(Phone.Top);

            Phone.Tap("imgPreviewFPCapture");
            Phone.Up();
            Assert.IsType<ScannerCaptureIBActivity>(Phone.Top);
        }

        [Fact]
        public void Job06_CancelOrBackReturnsAndSendsNothing()
        {
            Phone.Tap("btnCaptureOne");
            Finger(1);
            Phone.Tap("btnCancel_Click");
            // After Cancel, half a second of phone time passes before the main screen is expected.
            Phone.Wait(0.5);
            Assert.IsType<MainActivity>(Phone.Top);

            Phone.Tap("btnCaptureOne");
            Finger(1);
            Phone.Back();
            Assert.IsType<MainActivity>(Phone.Top);
            // Neither Cancel nor Back sends a file.
            Assert.Empty(Sent);
        }

        [Fact]
        public void Job07_NoScannerWaitsUntilOneIsPluggedIn()
        {
            IBScan.Unplug();
            Phone.Tap("btnCaptureOne");
            // Without a scanner the screen stays initialising until one is plugged in and queued
            // work runs.
            Assert.Equal("Initializing ...", Text("txtInstructionsFPCapture"));
            IBScan.Plug();
            Phone.RunQueue();
            Assert.Equal("Place finger on scanner", Text("txtInstructionsFPCapture"));
        }

        [Fact]
        public void Job08_ScannerPulledOutWhileCapturingClosesTheDevice()
        {
            Phone.Tap("btnCaptureOne");
            IBScan.Unplug();
            Phone.RunQueue();
            Assert.Contains("toast: Communication break with device", Phone.Lines);
            IBScan.Plug();
            Phone.Tap("btnCancel_Click");
            Phone.Wait(0.5);

            Assert.IsType<MainActivity>(Phone.Top);
            // Losing the device and then cancelling must print no line containing "Could not".
            Assert.DoesNotContain(Phone.Lines, sLine => sLine.Contains("Could not"));
        }

        [Fact]
        public void Job09_CaptureTimesOutTwentySecondsAfterTheScreenOpened()
        {
            Phone.Tap("btnCaptureOne");
            // After 19 seconds the capture screen is still open; 2.5 more reach 21.5, past the
            // 20-second timeout, which toasts and returns to the main screen.
            Phone.Wait(19);
            Assert.IsType<ScannerCaptureIBActivity>(Phone.Top);
            Phone.Wait(2.5);

            Assert.Contains("toast: Scanner timeout", Phone.Lines);
            Assert.IsType<MainActivity>(Phone.Top);
        }

        [Fact]
        public void Job10_TwoFingerCaptureWritesBothHalvesForTheCaller()
        {
            // Finger 11 is Left Slap; with TwoFinger only the slaps are offered, and the four
            // extras name the files written for the caller.
            Dictionary<string, object> oExtras = new Dictionary<string, object> { ["TwoFinger"] = true, ["Finger"] = "11" };
            foreach (string sName in new[] { "FPFileNameBMP", "FPFileNameWSQ", "FPFileNameBMP2", "FPFileNameWSQ2" })
                oExtras[sName] = Path.Combine(m_sRoot, sName);
            Phone.StartForResult("ScannerCaptureIBActivity", oExtras);
            Assert.Contains("\"Left Slap\" of [Left Slap, Right Slap]", Phone.Screen());
            byte[] print = Finger(1);
            Phone.Tap("btnOKFPCapture");

            Assert.Equal("result: Ok Captured=True Finger=11 DeviceId=SIM0001", Phone.Lines.Last());
            for (int iHalf = 0; iHalf < 2; iHalf++)
            {
                string sSuffix = iHalf == 0 ? "" : "2";
                // Each 6-pixel row splits into a left half, columns 0 to 2, and a right half,
                // columns 3 to 5; in row 1 the right half starts at index 1*6+3 = 9.
                byte[] half = Enumerable.Range(0, 4).SelectMany(y => print.Skip(y * 6 + iHalf * 3).Take(3)).ToArray();
                Assert.Equal(half, Pixels(Path.Combine(m_sRoot, "FPFileNameBMP" + sSuffix)));
                Assert.Equal(new byte[] { 0xFF, 0xA0, 0, 3, 0, 4 }.Concat(half).Concat(new byte[] { 0xFF, 0xA1 }), File.ReadAllBytes(Path.Combine(m_sRoot, "FPFileNameWSQ" + sSuffix)));
            }
        }

        [Fact]
        public void Job11_TouchOnTheInstructionsRepeatsThem()
        {
            Phone.Tap("btnCaptureOne");
            Phone.Tap("txtInstructionsFPCapture");
            Assert.Equal("toast: Place finger on scanner", Phone.Lines.Last());
        }

        [Fact]
        public void Job12_OkWithNothingCapturedAlertsAndSendsNothing()
        {
            IBScan.Unplug();
            Phone.Tap("btnCaptureOne");
            // With the scanner unplugged nothing is captured, so OK shows readFile's error as an
            // alert and returns to the main screen.
            Phone.Tap("btnOKFPCapture");

            Assert.IsType<MainActivity>(Phone.Top);
            Assert.StartsWith("alert: FetchFPs: Error (readFile): ", Phone.Lines.Last());
            Assert.Empty(Sent);
        }
    }
}
