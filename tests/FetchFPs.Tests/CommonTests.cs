/*
 * Checks the shared helpers in Common: the finger number, full label and two-letter code tables
 * must agree in every direction, and writeFile and readFile must return 0 on success and 1, with a
 * prefixed message in the error string, on failure.
 */
using System.IO;
using Xunit;

namespace FetchFPs.Tests
{
    public class CommonTests
    {
        [Fact]
        public void FingerTablesAgreeBothWaysAndKnowNoOtherFinger()
        {
            (int, string, string)[] aoFingers =
            {
                (1, "Right Thumb", "RT"), (2, "Right Index", "RI"), (3, "Right Middle", "RM"), (4, "Right Ring", "RR"),
                (5, "Right Little", "RL"), (6, "Left Thumb", "LT"), (7, "Left Index", "LI"), (8, "Left Middle", "LM"),
                (9, "Left Ring", "LR"), (10, "Left Little", "LL"), (11, "Left Slap", "LS"), (14, "Right Slap", "RS")
            };
            // Each tuple is checked all four ways, so any entry whose reverse lookup disagrees
            // fails here.
            foreach ((int iFinger, string sLabel, string sCode) in aoFingers)
            {
                Assert.Equal(sLabel, Common.getFingerLabel(iFinger));
                Assert.Equal(sCode, Common.getFingerLabelTwoCharacter(iFinger));
                Assert.Equal(iFinger, Common.getFingerNumberByLabel(sLabel));
                Assert.Equal(iFinger, Common.getFingerNumberByLabelTwoCharacter(sCode));
            }

            // Numbers and labels outside the tables fall back to "Unknown" and "XX", and looking
            // those fallbacks up again gives 0.
            Assert.Equal("Unknown", Common.getFingerLabel(12));
            Assert.Equal("XX", Common.getFingerLabelTwoCharacter(0));
            Assert.Equal(0, Common.getFingerNumberByLabel("Unknown"));
            Assert.Equal(0, Common.getFingerNumberByLabelTwoCharacter("XX"));
        }

        [Fact]
        public void WriteFileAndReadFileRoundTripAndReportErrors()
        {
            string sDir = Directory.CreateTempSubdirectory("common").FullName;
            string sFile = Path.Combine(sDir, "data.bin");
            string sError = "";
            byte[] data = { 0, 1, 2, 255 };
            byte[] read = null;

            Assert.Equal(0, Common.writeFile(sFile, data, ref sError));
            Assert.Equal(0, Common.readFile(sFile, ref read, ref sError));
            Assert.Equal(data, read);
            Assert.Equal("", sError);

            // The folder "missing" is never made, so the write cannot open its file; readFile
            // fails the same way on a file that does not exist.
            Assert.Equal(1, Common.writeFile(Path.Combine(sDir, "missing", "data.bin"), data, ref sError));
            Assert.StartsWith("Error (writeFile): ", sError);
            Assert.Equal(1, Common.readFile(Path.Combine(sDir, "missing.bin"), ref read, ref sError));
            Assert.StartsWith("Error (readFile): ", sError);
            Directory.Delete(sDir, true);
        }
    }
}
