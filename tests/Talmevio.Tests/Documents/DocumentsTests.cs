/*
 * Tests the document helpers: magic-byte checks on byte arrays, converter lookup through
 * ConverterFactory by MIME type or extension, and parser matching. The nested converter and parser
 * classes are stubs that only declare the types they accept and produce.
 */
using System;
using System.Collections.Generic;
using Talmevio.Documents;
using Xunit;

namespace Talmevio.Tests.Documents;

public class DocumentsTests
{
    class PdfToPcl : DocumentConverter
    {
        public override IEnumerable<string> SourceMimeTypes => new[] { "application/pdf" };
        public override IEnumerable<string> SourceExtensions => new[] { "pdf" };
        public override IEnumerable<string> TargetMimeTypes => new[] { "application/vnd.hp-pcl" };
        public override IEnumerable<string> TargetExtensions => new[] { "pcl" };
    }

    /// <summary>
    /// Inherits every type list unchanged, so it matches exactly what PdfToPcl matches. Listing it
    /// ahead of a plain PdfToPcl shows that the factory returns the first match in list order.
    /// </summary>
    class OtherPdfToPcl : PdfToPcl { }

    class PdfParser : DocumentParser
    {
        public override IEnumerable<string> MimeTypes => new[] { "application/pdf" };
        public override IEnumerable<string> Extensions => new[] { "pdf" };
    }

    /// <summary>
    /// In the third row the second row's bytes stop two bytes short. The fourth row has a different
    /// fourth byte and is also shorter. Both rows must fail the JFIF check.
    /// </summary>
    [Theory]
    [InlineData("255044462D312E37", true, false)]
    [InlineData("FFD8FFE000104A46494600", false, true)]
    [InlineData("FFD8FFE000104A4649", false, false)]
    [InlineData("FFD8FFE100104A464946", false, false)]
    public void Signatures(string hex, bool pdf, bool jfif)
    {
        var bytes = Convert.FromHexString(hex);
        Assert.Equal((pdf, jfif), (bytes.IsPdf(), bytes.IsJfif()));
    }

    [Fact]
    public void FactoryPicksMatchingConverter()
    {
        var first = new OtherPdfToPcl();
        // NullConverter is placed first, so the lookup must pass over an entry that is not the
        // requested type.
        var factory = new ConverterFactory(new IConverter[] { new NullConverter(), first, new PdfToPcl() });
        Assert.Same(first, factory.GetConverter<PdfToPcl>("application/pdf", "pcl"));
        // Source and target each accept either a MIME type or an extension, with any case and a
        // leading dot.
        Assert.Same(first, factory.GetConverter<PdfToPcl>(".PDF", "APPLICATION/VND.HP-PCL"));
        // Swapping source and target finds nothing, because direction matters.
        Assert.Null(factory.GetConverter<PdfToPcl>("pcl", "pdf"));
        Assert.False(factory.CanConvert<PdfToPcl>("txt", "pcl"));
        Assert.True(factory.CanConvert<IConverter>("pdf", ".pcl"));
        // Every converter in the list is searched by its type, and none of them is a NullConverter
        // that handles pdf to pcl.
        Assert.False(factory.CanConvert<NullConverter>("pdf", "pcl"));
    }

    /// <summary>
    /// Leading dots are ignored, however many there are, but a trailing dot makes no match.
    /// </summary>
    [Theory]
    [InlineData("Application/PDF", true)]
    [InlineData("..Pdf", true)]
    [InlineData("pdf.", false)]
    public void ParserMatches(string input, bool expected) => Assert.Equal(expected, new PdfParser().CanParse(input));
}
