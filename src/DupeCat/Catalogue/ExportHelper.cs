/*
 * Writes a list of duplicate groups to disk in two forms: a flat CSV with one row per file, and a
 * standalone dark-themed HTML report. Both walk the groups in the caller's order and, within each
 * group, its Files list in order. The CSV repeats each group's hash, count, size and wasted bytes
 * on every file row. The HTML report has a summary box, then one header row per group followed by
 * that group's file rows. Q quotes CSV fields and HtmlEnc escapes text placed into markup.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DupeCat.Core;

namespace DupeCat.Catalogue
{
    /// <summary>
    /// Exports duplicate scan results to CSV and HTML formats.
    /// </summary>
    public static class ExportHelper
    {
        // ── CSV ───────────────────────────────────────────────────────────────

        public static void ExportCsv(string path, List<DuplicateGroup> groups)
        {
            // Encoding.UTF8 writes the BOM so Excel opens UTF-8 correctly
            using (var sw = new System.IO.StreamWriter(path, false, Encoding.UTF8))
            {
                // Header column order must stay in step with the field order in the string.Join
                // below.
                sw.WriteLine("GroupHash,FileCount,FileSize,WastedBytes,FilePath,IsCanonical");

                foreach (var group in groups)
                {
                    foreach (var file in group.Files)
                    {
                        // Only the hash and the path go through Q, because they can contain commas
                        // or quotes; numeric fields are written bare. Example: the path a"b,c is
                        // written as "a""b,c".
                        sw.WriteLine(string.Join(",",
                            Q(group.Hash),
                            group.Count,
                            group.FileSize,
                            group.WastedBytes,
                            Q(file.FullPath),
                            file.IsCanonical ? "1" : "0"
                        ));
                    }
                }
            }
        }

        // ── HTML ──────────────────────────────────────────────────────────────

        public static void ExportHtml(string path, List<DuplicateGroup> groups)
        {
            // Sums WastedBytes over all groups for the summary box; groups wasting 100 and 250
            // bytes give 350.
            long totalRecoverable = 0;
            foreach (var g in groups) totalRecoverable += g.WastedBytes;

            var sb = new StringBuilder();
            sb.AppendLine("<!DOCTYPE html>");
            sb.AppendLine("<html lang=\"en\"><head><meta charset=\"UTF-8\">");
            // The title and the Scan date box are both stamped with the local clock at the moment
            // of export.
            sb.AppendLine("<title>DupeCat Report — " + HtmlEnc(DateTime.Now.ToString()) + "</title>");
            sb.AppendLine("<style>");
            sb.AppendLine(@"
body { font-family: Segoe UI, Arial, sans-serif; background:#1a1a2e; color:#e0e0e0; margin:0; padding:16px; }
h1   { color:#a78bfa; }
.summary { background:#16213e; border:1px solid #0f3460; border-radius:8px;
           padding:12px 20px; margin-bottom:20px; display:flex; gap:40px; }
.summary span { font-size:13px; color:#94a3b8; }
.summary b { color:#e0e0e0; font-size:18px; display:block; }
table { border-collapse:collapse; width:100%; font-size:13px; }
thead tr { background:#0f3460; position:sticky; top:0; }
th { padding:8px 12px; text-align:left; cursor:pointer; user-select:none; color:#a78bfa; }
th:hover { background:#1a4a8a; }
td { padding:6px 12px; border-bottom:1px solid #0f3460; word-break:break-all; }
tr:hover td { background:#16213e; }
.group-row td { background:#0d2a50; font-weight:bold; color:#7dd3fc; }
.canon { color:#4ade80; }
.dup   { color:#f87171; }
.wasted { color:#fbbf24; }
.hash  { font-family:monospace; font-size:11px; color:#94a3b8; }
");
            sb.AppendLine("</style></head><body>");
            sb.AppendFormat("<h1>DupeCat Duplicate Report</h1>\n");
            sb.AppendLine("<div class=\"summary\">");
            sb.AppendFormat("  <div><span>Scan date</span><b>{0}</b></div>\n", HtmlEnc(DateTime.Now.ToString("yyyy-MM-dd HH:mm")));
            // N0 adds group separators, so 1234 groups show as 1,234 under an en-US culture.
            sb.AppendFormat("  <div><span>Duplicate groups</span><b>{0:N0}</b></div>\n", groups.Count);
            sb.AppendFormat("  <div><span>Total recoverable</span><b class=\"wasted\">{0}</b></div>\n", HtmlEnc(FileEntry.FormatSize(totalRecoverable)));
            sb.AppendLine("</div>");

            sb.AppendLine("<table id=\"report\">");
            sb.AppendLine("<thead><tr><th>Group / Path</th><th>Size</th><th>Type</th><th>Hash (partial)</th></tr></thead><tbody>");

            foreach (var group in groups)
            {
                // The header row spans all four columns; the per-file size comes from the first
                // file, or "-" when the group has no files.
                sb.AppendFormat("<tr class=\"group-row\"><td colspan=\"4\">▸ {0:N0} files &bull; {1} each &bull; <span class=\"wasted\">{2} wasted</span></td></tr>\n",
                    group.Count,
                    HtmlEnc(group.Files.Count > 0 ? group.Files[0].SizeFormatted : "-"),
                    HtmlEnc(group.WastedFormatted));

                foreach (var file in group.Files)
                {
                    // Each file that is == to group.Canonical gets the star and the canon class;
                    // every other file gets the dup class.
                    bool isCanon = file == group.Canonical;
                    // The hash cell shows the first 16 characters plus an ellipsis when the hash
                    // has 16 or more characters, so a hash of exactly 16 still gets one. A shorter
                    // hash is shown whole, and a null hash shows as "?".
                    sb.AppendFormat(
                        "<tr><td class=\"{0}\">{1}&nbsp;{2}</td><td>{3}</td><td>{4}</td><td class=\"hash\">{5}</td></tr>\n",
                        isCanon ? "canon" : "dup",
                        isCanon ? "★" : "◦",
                        HtmlEnc(file.FullPath),
                        HtmlEnc(file.SizeFormatted),
                        HtmlEnc(file.Extension),
                        HtmlEnc(group.Hash != null && group.Hash.Length >= 16 ? group.Hash.Substring(0, 16) + "…" : group.Hash ?? "?"));
                }
            }

            sb.AppendLine("</tbody></table>");
            // The sort script moves only file rows and re-appends them after the group rows, so
            // sorted files no longer sit under their headers; clicking the same header again
            // reverses the order.
            sb.AppendLine(@"<script>
// Simple table sort on column click
document.querySelectorAll('th').forEach(function(th,i){
  th.addEventListener('click',function(){
    var tbody=document.querySelector('tbody');
    var rows=Array.from(tbody.querySelectorAll('tr:not(.group-row)'));
    var asc=th.dataset.asc!='1';
    rows.sort(function(a,b){
      var av=a.cells[i]?a.cells[i].innerText:'';
      var bv=b.cells[i]?b.cells[i].innerText:'';
      return asc?av.localeCompare(bv):bv.localeCompare(av);
    });
    rows.forEach(function(r){tbody.appendChild(r);});
    th.dataset.asc=asc?'1':'0';
  });
});
</script>");
            sb.AppendLine("</body></html>");

            // Writes the whole report in one call as UTF-8, matching the charset declared in the
            // head.
            System.IO.File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
        }

        // ── Helpers ───────────────────────────────────────────────────────────

        private static string Q(string? s) => "\"" + (s ?? "").Replace("\"", "\"\"") + "\"";

        /// <summary>
        /// Escapes &amp;, &lt;, &gt; and double quotes, so the result is usable in text and in
        /// quoted attributes; null becomes an empty string.
        /// </summary>
        private static string HtmlEnc(string? s)
        {
            if (s == null) return string.Empty;
            // & must be replaced first; otherwise the & in entities added by later replacements
            // would be escaped again, turning < into &amp;lt;.
            return s.Replace("&", "&amp;")
                    .Replace("<", "&lt;")
                    .Replace(">", "&gt;")
                    .Replace("\"", "&quot;");
        }
    }
}
