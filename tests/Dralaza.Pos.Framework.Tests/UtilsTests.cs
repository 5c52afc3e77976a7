/*
 * Tests the small helpers: ImageUtil.Validate on uploads that are empty, too large or not images;
 * StringUtils.Generate; the ValidationMessage keys; and the string and Guid extension checks.
 */
using Dralaza.Pos.Framework.Exceptions;
using Dralaza.Pos.Framework.Extensions;
using Dralaza.Pos.Framework.Utils;
using Dralaza.Pos.Framework.Validation;
using Microsoft.AspNetCore.Http;

namespace Dralaza.Pos.Framework.Tests;

public class UtilsTests
{
    /// <summary>
    /// Headers must be set because FormFile keeps ContentType in its Headers, which are null unless
    /// assigned.
    /// </summary>
    private static IFormFile Upload(long length, string contentType)
    {
        return new FormFile(new MemoryStream(new byte[length]), 0, length, "image", "upload")
        {
            Headers = new HeaderDictionary(),
            ContentType = contentType
        };
    }

    [Theory]
    [InlineData(1024, "image/png", null)]
    [InlineData(0, "image/png", "Uploaded file should not be empty.")]
    [InlineData(ImageUtil.MaxFileSize + 1, "image/png", "Uploaded file should not be larger than 2MB in size.")]
    [InlineData(1024, "text/plain", "Uploaded file should be image.")]
    public void ImageUtil_passes_small_images_and_rejects_empty_large_and_other_files(long length, string contentType, string message)
    {
        var ex = Record.Exception(() => ImageUtil.Validate(Upload(length, contentType)));
        // The message is read only from a DralazaPosValidationException, under the "image" key.
        Assert.Equal(message, (ex as DralazaPosValidationException)?.Errors["image"]);
        // An exception must occur exactly when a message is expected, so an unexpected exception
        // of another type fails here.
        Assert.Equal(message == null, ex == null);
    }

    [Fact]
    public void StringUtils_generates_codes_of_capitals_and_digits()
    {
        var code = StringUtils.Generate(64);
        Assert.Equal(64, code.Length);
        Assert.Matches("^[A-Z0-9]+$", code);
    }

    [Fact]
    public void Validation_helpers_give_message_keys_and_checks()
    {
        Assert.Equal("required", ValidationMessage.Required());
        Assert.Equal("longerThan:5", ValidationMessage.LongerThan(5));
        Assert.Equal("lessThan:3", ValidationMessage.LessThan(3));

        // Unlike string.IsNullOrEmpty, this extension counts a string of only whitespace as empty.
        Assert.True(" ".IsNullOrEmpty());
        Assert.False("abc".IsNullOrEmpty());
        Assert.True("abcdef".IsLongerThan(5));
        Assert.False("abcde".IsLongerThan(5));
        // A null string is never longer than any length, not even 0.
        Assert.False(((string)null).IsLongerThan(0));

        // Guid.Empty counts as empty, just as a null Guid? does.
        Assert.True(Guid.Empty.IsNullOrEmpty());
        Assert.True(((Guid?)null).IsNullOrEmpty());
        Assert.False(((Guid?)null).IsNotNull());
        Assert.True(Guid.NewGuid().IsNotNull());
    }
}
