/*
 * Tests for ScriptFileImporter.Read: PDF reflow with the original bytes, DOCX paragraphs, plain
 * text decoding (UTF-8, UTF-16 with its byte order mark, GBK), and the errors for unknown formats,
 * blank text and a DOCX without its body.
 */
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace AIHandwritingPrompt.Windows;

public class ScriptFileImporterTests
{
    /// <summary>
    /// Each call creates a new temporary subdirectory, so tests never share a path even when they
    /// reuse a file name.
    /// </summary>
    private static string NewFile(string name) => Path.Combine(Directory.CreateTempSubdirectory().FullName, name);

    [Fact]
    public void PdfIsReflowedAndKeepsItsBytes()
    {
        var builder = new PdfDocumentBuilder();
        var page = builder.AddPage(595, 842);
        var font = builder.AddStandard14Font(Standard14Font.Helvetica);
        var y = 700;
        // The y value is lowered before each use, so the lines sit at 680, 660 and 640, top to
        // bottom; the expected text joins the first two with a space and breaks the line after the
        // period.
        foreach (var line in new[] { "Hello", "world.", "Next" }) page.AddText(line, 12, new(50, y -= 20), font);
        var file = NewFile("Script.PDF");
        File.WriteAllBytes(file, builder.Build());
        var (text, document) = ScriptFileImporter.Read(file);
        Assert.Equal("Hello world.\nNext", text);
        // The returned document must be the file's bytes, unchanged.
        Assert.Equal(File.ReadAllBytes(file), document);
    }

    /// <summary>
    /// A null body writes an archive with no entries at all, which is the DOCX-without-body error
    /// case.
    /// </summary>
    private static string Docx(string? body)
    {
        var file = NewFile("script.docx");
        using var archive = ZipFile.Open(file, ZipArchiveMode.Create);
        if (body != null)
        {
            // The writer is disposed at the end of this block, so the entry is flushed before the
            // archive itself closes.
            using var writer = new StreamWriter(archive.CreateEntry("word/document.xml").Open());
            writer.Write($"<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>{body}</w:body></w:document>");
        }
        return file;
    }

    [Fact]
    public void DocxGivesOneLineAParagraph()
    {
        var (text, document) = ScriptFileImporter.Read(Docx("<w:p><w:r><w:t>第一</w:t><w:tab/><w:t>行</w:t></w:r></w:p><w:p/><w:p><w:r><w:t>a</w:t><w:br/><w:t>b</w:t></w:r></w:p>"));
        // The tab and break elements become a tab and a newline, and the empty paragraph adds no
        // blank line.
        Assert.Equal("第一\t行\na\nb", text);
        Assert.Null(document);
    }

    [Theory]
    [InlineData("script.txt", "utf-8")]
    [InlineData("script.md", "utf-16")]
    [InlineData("script.txt", "utf-16BE")]
    [InlineData("script.txt", "gb2312")]
    public void PlainTextIsDecoded(string name, string encoding)
    {
        // GetEncoding("gb2312") only succeeds after the code pages provider is registered.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        CultureInfo.CurrentCulture = new("zh-CN");
        var file = NewFile(name);
        // WriteAllText writes the encoding's preamble, so both UTF-16 cases start with a byte
        // order mark and the GBK case has none.
        File.WriteAllText(file, "台词 lines", Encoding.GetEncoding(encoding));
        Assert.Equal("台词 lines", ScriptFileImporter.Read(file).Text);
    }

    [Fact]
    public void BadFilesThrowInvalidData()
    {
        var blank = NewFile("blank.txt");
        File.WriteAllText(blank, " \n\t ");
        var unknown = NewFile("script.xyz");
        File.WriteAllText(unknown, "text");
        // The three cases are whitespace-only text, an unknown extension and a DOCX with no
        // document.xml.
        foreach (var file in new[] { blank, unknown, Docx(null) })
            Assert.Throws<InvalidDataException>(() => ScriptFileImporter.Read(file));
    }
}
