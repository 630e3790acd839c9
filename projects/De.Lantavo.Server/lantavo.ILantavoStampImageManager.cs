/*
 * Contract for requesting a stamp image download for a client.
 */
using System;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
    public interface ILantavoStampImageManager
    {
        bool RequestImageDownload(System.Guid clientId, Guid? customId, LantavoImageEntry image);
    }
}
