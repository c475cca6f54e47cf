/*
 * Tests GetText on files in a mounted image. A docx yields a UTF-16 NativeBlobFile that is cached
 * on the file, and a PNG yields text through OCR only when an OCR handle is passed. Non-documents,
 * documents without text and documents of 30 MB or more give null and cache nothing.
 * PossibleExtName decides, ahead of the file name, whether a file is treated as a document.
 */
using System.Text;
using VALMELOR.Logical.Extensions;
using VALMELOR.Logical.Native;
using VALMELOR.Logical.Ocr;

namespace VALMELOR.Logical.Tests;

public class TextTests
{
    /// <summary>A docx whose word/document.xml holds one paragraph per string (XML as given), plus padding bytes.</summary>
    private static byte[] Docx(string[] paragraphs, int padding = 0) => Mounted.Zip(
        ("word/document.xml", Encoding.UTF8.GetBytes("<w:document xmlns:w=\"w\"><w:body>" +
            string.Concat(paragraphs.Select(p => $"<w:p><w:r><w:t>{p}</w:t></w:r></w:p>")) + "</w:body></w:document>")),
        ("word/media/pad.bin", new byte[padding]));

    /// <summary>
    /// The text blob holds UTF-16 little-endian bytes, hence Encoding.Unicode.
    /// </summary>
    private static string Read(IFile? text) => Encoding.Unicode.GetString(text!.ReadAllBytes());

    [Fact]
    public void GetText_Docx_GivesUtf16TextBlobKeptOnTheFile()
    {
        using var m = new Mounted(("report.docx", Docx(["Salt &amp; pepper", "Second line"])));
        var doc = m.File("report.docx");

        var text = Assert.IsType<NativeBlobFile>(doc.GetText(m.Cd));
        Assert.Equal("report.docx.text", text.Name);
        // The &amp; entity comes back as &, and every paragraph ends with '\n'.
        Assert.Equal("Salt & pepper\nSecond line\n", Read(text));
        Assert.Same(doc, text.Source);
        Assert.Same(text, doc.Text);
        // A second call returns the cached blob rather than building a new one.
        Assert.Same(text, doc.GetText(m.Cd));
    }

    [Fact]
    public void GetText_Png_IsReadByOcrOnlyWithAHandle()
    {
        var png = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Fixtures", "word.png"));
        using var m = new Mounted(("word.png", png));
        var file = m.File("word.png");

        // Without an OCR handle nothing is cached, so the later call with a handle still runs OCR.
        Assert.Null(file.GetText(m.Cd));
        Assert.Null(file.Text);
        Assert.Contains("Harbour", Read(file.GetText(m.Cd, OcrEngine.InitModels(true))));
    }

    [Theory]
    [InlineData("notes.txt", "words", 0)]                // a docx's bytes under a name that is no document
    [InlineData("empty.docx", null, 0)]                  // a document without text
    [InlineData("big.docx", "words", 30 * 1024 * 1024)]  // a document of 30 MB or more
    public void GetText_NoTextToGive_GivesNull(string name, string? paragraph, int padding)
    {
        using var m = new Mounted((name, Docx(paragraph is null ? [] : [paragraph], padding)));
        var file = m.File(name);
        Assert.Null(file.GetText(m.Cd));
        Assert.Null(file.Text);
    }

    [Fact]
    public void IsCommonDoc_PossibleExtNameWinsOverTheName()
    {
        using var m = new Mounted(("scan.bin", Docx(["words"])), ("report.docx", Docx(["words"])));
        var bin = m.File("scan.bin");
        var doc = m.File("report.docx");
        bin.PossibleExtName = "docx";
        doc.PossibleExtName = "bin";
        // The .bin file is read as a docx, while the real .docx, labelled bin, gives null.
        Assert.Equal("words\n", Read(bin.GetText(m.Cd)));
        Assert.Null(doc.GetText(m.Cd));
    }
}
