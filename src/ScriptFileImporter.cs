/*
 * Turns an imported script file into plain readable text, choosing an extractor by file extension.
 * Read is the only entry point: it calls the extractor for the format, rejects blank results, and
 * for PDFs reads the raw bytes again so the caller can display the original. PDF text is reflowed
 * so wrapped lines rejoin into paragraphs, while the other formats keep their own line breaks.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using UglyToad.PdfPig;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace AIHandwritingPrompt.Windows;

static class ScriptFileImporter
{
    /// <summary>
    /// Extension matching ignores case, so "Script.PDF" is read as a PDF. An unknown extension
    /// throws InvalidDataException, and so does text that is empty or only whitespace.
    /// </summary>
    internal static (string Text, byte[]? Document) Read(string file)
    {
        var extension = Path.GetExtension(file).ToLowerInvariant();
        var text = extension switch
        {
            ".pdf" => ExtractPdf(file),
            ".docx" => ExtractDocx(file),
            ".doc" => ExtractLegacyDoc(file),
            ".rtf" => ExtractRtf(file),
            ".txt" or ".md" => ReadPlain(file),
            _ => throw new InvalidDataException("不支持此文件格式。")
        };
        if (string.IsNullOrWhiteSpace(text))
            throw new InvalidDataException("未能提取到可阅读的文本。");
        return (text, extension == ".pdf" ? File.ReadAllBytes(file) : null);
    }

    private static string ReadPlain(string file)
    {
        var bytes = File.ReadAllBytes(file);
        // Tries strict UTF-8, then UTF-16 little-endian, then UTF-16 big-endian; a UTF-16 decoder is
        // tried only when the file starts with its byte order mark. Each decoder throws on invalid
        // bytes, so the loop moves on to the next one instead of returning replacement characters.
        foreach (var encoding in new Encoding[] { new UTF8Encoding(false, true), new UnicodeEncoding(false, true, true), new UnicodeEncoding(true, true, true) })
        {
            if (encoding is UnicodeEncoding && !bytes.AsSpan().StartsWith(encoding.Preamble)) continue;
            try { return encoding.GetString(bytes).TrimStart('\uFEFF'); } catch (DecoderFallbackException) { }
        }
        // This is reached only when no strict decoder fits. It reads the ANSI code page of the
        // current culture, such as GBK for Chinese, and does not throw.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        return Encoding.GetEncoding(System.Globalization.CultureInfo.CurrentCulture.TextInfo.ANSICodePage).GetString(bytes);
    }

    private static string ExtractPdf(string file)
    {
        using var document = PdfDocument.Open(file);
        // Each page is reflowed on its own, and the pages are joined with a blank line; pages with
        // no text are skipped.
        return string.Join("\n\n", document.GetPages().Select(page => Reflow(ContentOrderTextExtractor.GetText(page))).Where(x => x.Length > 0));
    }

    /// <summary>
    /// Rejoins lines that the PDF layout wrapped. A line starting with a letter or digit joins the
    /// previous line with a space, unless that line ended in sentence punctuation. So "Hello" then
    /// "world" gives "Hello world", but "Done." then "Next" stays on two lines. Blank lines become
    /// a single paragraph break, never doubled and never at the start.
    /// </summary>
    private static string Reflow(string source)
    {
        var lines = source.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        var output = new StringBuilder();
        foreach (var raw in lines)
        {
            var line = raw.Trim();
            if (line.Length == 0) { if (output.Length > 0 && !output.ToString().EndsWith("\n\n")) output.Append("\n\n"); continue; }
            if (output.Length > 0 && output[^1] != '\n' && Regex.IsMatch(line, @"^[\p{L}\p{N}]") && !Regex.IsMatch(output.ToString().TrimEnd(), @"[。！？.!?:：;；]$"))
                output.Append(' ');
            else if (output.Length > 0 && output[^1] != '\n') output.Append('\n');
            output.Append(line);
        }
        return output.ToString().Trim();
    }

    private static string ExtractDocx(string file)
    {
        using var archive = ZipFile.OpenRead(file);
        using var stream = (archive.GetEntry("word/document.xml") ?? throw new InvalidDataException("DOCX 缺少正文。")).Open();
        var doc = XDocument.Load(stream);
        XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        // Each w:p element becomes one line, with w:tab written as a tab and w:br as a line break;
        // empty paragraphs are dropped.
        return string.Join("\n", doc.Descendants(w + "p").Select(paragraph => string.Concat(paragraph.Descendants().Where(x => x.Name == w + "t" || x.Name == w + "tab" || x.Name == w + "br").Select(x => x.Name == w + "t" ? x.Value : x.Name == w + "tab" ? "\t" : "\n"))).Where(line => !string.IsNullOrWhiteSpace(line)));
    }

    private static string ExtractRtf(string file)
    {
        // The RTF is parsed by a WPF RichTextBox, so this must run on an STA thread, as WPF
        // controls require.
        var box = new System.Windows.Controls.RichTextBox();
        using var stream = File.OpenRead(file);
        var range = new System.Windows.Documents.TextRange(box.Document.ContentStart, box.Document.ContentEnd);
        range.Load(stream, System.Windows.DataFormats.Rtf);
        return range.Text;
    }

    // Reading the binary DOC format is delegated to an installed Microsoft Word through automation,
    // used only when a .doc file is imported.
    private static string ExtractLegacyDoc(string file)
    {
        var type = Type.GetTypeFromProgID("Word.Application") ?? throw new InvalidOperationException("读取 DOC 文件需要安装 Microsoft Word；也可以先另存为 DOCX 再导入。");
        dynamic app = Activator.CreateInstance(type)!;
        dynamic? document = null;
        try
        {
            app.Visible = false;
            document = app.Documents.Open(file, ReadOnly: true, Visible: false);
            return (string)document!.Content.Text;
        }
        finally
        {
            // Closes the document without saving and quits Word even when opening failed. Errors
            // here are swallowed so they do not replace the original result or exception.
            try { if (document != null) document.Close(false); } catch { }
            try { app.Quit(false); } catch { }
        }
    }
}
