namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using De.DorraRo.Model;

    /// <summary>
    /// Sizes that placeholder pages are shown in until the page details of their files are known.
    /// </summary>
    public static class LantavoJobPageSizeInfoFactory
    {
        /// <summary>
        /// The default page size (A4 portrait, in mm) for a placeholder page added with the template
        /// <paramref name="templateId"/>; the template's own page sizes are known only once the file is detected.
        /// </summary>
        public static LantavoMillimeterSize CreateDefaultSizeInfo(Guid templateId)
        {
            return new LantavoMillimeterSize(210.0d, 297.0d);
        }
    }
}
