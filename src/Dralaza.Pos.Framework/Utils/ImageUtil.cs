/*
 * Checks an uploaded form file against size and image content-type rules, and throws a validation
 * exception that carries the collected errors.
 */
using Microsoft.AspNetCore.Http;
using Dralaza.Pos.Framework.Exceptions;
using System.Collections.Generic;
using System.Linq;

namespace Dralaza.Pos.Framework.Utils
{
    public static class ImageUtil
    {
        public const long MaxFileSize = 2000000;

        public static void Validate(IFormFile file)
        {
            // Every message uses the key "image" and TryAdd keeps the first one. An empty file
            // therefore reports only the empty message even if its type is wrong, and an oversized
            // non-image reports only the size message.
            var errors = new Dictionary<string, string>();
            if (file.Length == 0)
            {
                errors.TryAdd("image", "Uploaded file should not be empty.");
            }
            if (file.Length > MaxFileSize)
            {
                errors.TryAdd("image", "Uploaded file should not be larger than 2MB in size.");
            }
            if (file.ContentType != "image/x-png" 
                && file.ContentType != "image/pjpeg" 
                && file.ContentType != "image/jpeg" 
                && file.ContentType != "image/bmp" 
                && file.ContentType != "image/png" 
                && file.ContentType != "image/gif")
            {
                errors.TryAdd("image", "Uploaded file should be image.");
            }

            if (errors.Any())
                throw new DralazaPosValidationException(errors);
        }
    }
}
