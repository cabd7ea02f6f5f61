/*
 * Turns user page selections such as "1-3, 5" into sorted, merged inclusive ranges checked against
 * a page count, formats ranges back to text, and counts the fixed-size chunks they split into.
 * TryParsePageRanges splits on commas, parses each part with TryParseRangePart, checks bounds,
 * then merges with MergePageRanges; blank input yields the whole document.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxmeDex.Service
{
    internal class PageRangeService
    {
        private const string InvalidRangeMessage = "Invalid page range. Use values like 1-3, 5, 8-10.";

        /// <summary>
        /// On false, ranges stays null and errorMessage says whether the syntax or the bounds were
        /// wrong; on true, errorMessage is null.
        /// </summary>
        public bool TryParsePageRanges(string input, int totalPages, out List<(int Start, int End)> ranges, out string errorMessage)
        {
            ranges = null;
            errorMessage = null;

            if (string.IsNullOrWhiteSpace(input))
            {
                ranges = CreateFullDocumentRange(totalPages);
                return true;
            }

            var parsedRanges = new List<(int Start, int End)>();
            // RemoveEmptyEntries drops ",,", but whitespace-only parts such as " " survive the
            // split, hence the trim check below.
            foreach (var rawPart in input.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var part = rawPart.Trim();
                if (part.Length == 0)
                {
                    continue;
                }

                if (!TryParseRangePart(part, out int startPage, out int endPage))
                {
                    errorMessage = InvalidRangeMessage;
                    return false;
                }

                // Rejects reversed or out-of-range parts: with totalPages 10, "5-3", "0" and "12"
                // all fail here.
                if (startPage < 1 || endPage < 1 || startPage > endPage || endPage > totalPages)
                {
                    errorMessage = $"Page ranges must be between 1 and {totalPages}.";
                    return false;
                }

                parsedRanges.Add((startPage, endPage));
            }

            // Empty only when every part was whitespace, e.g. " , ", which is treated like blank
            // input.
            ranges = parsedRanges.Count == 0
                ? CreateFullDocumentRange(totalPages)
                : MergePageRanges(parsedRanges);

            return true;
        }

        /// <summary>
        /// Single-page ranges print as one number: [(1,3),(5,5)] becomes "1-3, 5".
        /// </summary>
        public string FormatPageRanges(List<(int Start, int End)> ranges)
        {
            return string.Join(", ",
                ranges.Select(range => range.Start == range.End
                    ? $"{range.Start}"
                    : $"{range.Start}-{range.End}"));
        }

        /// <summary>
        /// Each range is chunked on its own and rounded up, so chunks never span two ranges: (1,10)
        /// with 4 pages per chunk gives ceil(10/4) = 3. The 1d forces floating-point division.
        /// </summary>
        public int CalculateChunkCount(List<(int Start, int End)> ranges, int maxPagesPerChunk)
        {
            return ranges.Sum(range => (int)Math.Ceiling((range.End - range.Start + 1d) / maxPagesPerChunk));
        }

        private static bool TryParseRangePart(string part, out int startPage, out int endPage)
        {
            // Any hyphen means range syntax: "1-2-3" splits into three parts and "-5" gives an
            // empty first part, so both fail.
            if (part.Contains("-"))
            {
                var rangeParts = part.Split('-');
                if (rangeParts.Length != 2 || !int.TryParse(rangeParts[0].Trim(), out startPage) || !int.TryParse(rangeParts[1].Trim(), out endPage))
                {
                    startPage = 0;
                    endPage = 0;
                    return false;
                }

                return true;
            }

            if (int.TryParse(part, out startPage))
            {
                endPage = startPage;
                return true;
            }

            endPage = 0;
            return false;
        }

        private static List<(int Start, int End)> CreateFullDocumentRange(int totalPages)
        {
            return new List<(int, int)> { (1, totalPages) };
        }

        private static List<(int Start, int End)> MergePageRanges(List<(int Start, int End)> ranges)
        {
            // Sorting by start makes overlapping or adjacent ranges consecutive so one pass can
            // merge them.
            var orderedRanges = ranges.OrderBy(range => range.Start).ThenBy(range => range.End).ToList();
            var mergedRanges = new List<(int Start, int End)>();

            foreach (var range in orderedRanges)
            {
                if (mergedRanges.Count == 0)
                {
                    mergedRanges.Add(range);
                    continue;
                }

                var previousRange = mergedRanges[mergedRanges.Count - 1];
                // Adjacent ranges join too: (1,3),(4,6) becomes (1,6) because 4 <= 3+1, while
                // (1,3),(5,6) stay separate; Math.Max keeps (1,10) when (2,3) follows.
                if (range.Start <= previousRange.End + 1)
                {
                    mergedRanges[mergedRanges.Count - 1] = (previousRange.Start, Math.Max(previousRange.End, range.End));
                }
                else
                {
                    mergedRanges.Add(range);
                }
            }

            return mergedRanges;
        }
    }
}
