/*
 * Covers PageRangeService's parsing of a page list against a page count, its formatting and its
 * chunk count.
 */
using System.Collections.Generic;
using IxmeDex.Service;
using Xunit;

namespace IxmeDex.Tests
{
    public class PageRangeServiceTests
    {
        private readonly PageRangeService _service = new PageRangeService();

        [Fact]
        public void ParsesMergesRejectsAndCountsChunks()
        {
            // Entries are sorted and touching ones merged: 2-3, 4 and 5 join into 2-5, while the
            // empty entry and stray spaces are skipped.
            Assert.True(_service.TryParsePageRanges("8-10, 2-3, 4,, 5 ", 12, out var ranges, out _));
            Assert.Equal(new List<(int, int)> { (2, 5), (8, 10) }, ranges);
            Assert.Equal("2-5, 8-10", _service.FormatPageRanges(ranges));

            // A blank list means every page, 1 to the count.
            Assert.True(_service.TryParsePageRanges(" ", 12, out var all, out _));
            Assert.Equal(new List<(int, int)> { (1, 12) }, all);

            Assert.False(_service.TryParsePageRanges("9-2", 12, out _, out var reversed));
            Assert.Equal("Page ranges must be between 1 and 12.", reversed);
            Assert.False(_service.TryParsePageRanges("0", 12, out _, out _));
            Assert.False(_service.TryParsePageRanges("13", 12, out _, out _));
            Assert.False(_service.TryParsePageRanges("1-x", 12, out _, out var malformed));
            Assert.Equal("Invalid page range. Use values like 1-3, 5, 8-10.", malformed);

            // Chunks stay inside a range: 1-10 at 4 per chunk needs 3 (4, 4, 2) and 12-13 one
            // more, giving 4 where 12 pages alone would give 3.
            Assert.Equal(4, _service.CalculateChunkCount(new List<(int, int)> { (1, 10), (12, 13) }, 4));
        }
    }
}
