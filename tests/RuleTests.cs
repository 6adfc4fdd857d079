/*
 * Unit tests of two derived properties: the coordinates that setting Position.Align gives for the
 * nine ContentAlignment presets, and the name RXPDF takes from its output path.
 */
using System.Drawing;
using Jalsano.DigitalSignature;
using Xunit;

namespace Security.Tests
{
    public class RuleTests
    {
        [Fact]
        public void AlignSetsTheNinePresetPositions()
        {
            ContentAlignment[] aligns = { ContentAlignment.TopLeft, ContentAlignment.TopCenter, ContentAlignment.TopRight,
                ContentAlignment.MiddleLeft, ContentAlignment.MiddleCenter, ContentAlignment.MiddleRight,
                ContentAlignment.BottomLeft, ContentAlignment.BottomCenter, ContentAlignment.BottomRight };
            // Columns give FromLeft and rows give FromBottom. MiddleRight is index 5, so its left
            // is lefts[2] = 400 and its bottom is bottoms[1] = 400.
            int[] lefts = { 50, 225, 400 }, bottoms = { 725, 400, 25 };
            for (int i = 0; i < aligns.Length; i++)
            {
                Position position = new Position { Align = aligns[i] };
                Assert.Equal(lefts[i % 3], position.FromLeft);
                Assert.Equal(bottoms[i / 3], position.FromBottom);
            }
        }

        [Fact]
        public void OutFileNameIsTheOutputNameWithoutItsExtension()
        {
            // Only the folder and the last extension are removed.
            Assert.Equal("report.final", new RXPDF { OutputFilePath = "/tmp/signed/report.final.pdf" }.OutFileName);
        }
    }
}
