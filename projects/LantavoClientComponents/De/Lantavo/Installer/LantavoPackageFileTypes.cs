using System;
 
using System.Xml.Serialization;

namespace De.Lantavo.Installer
{
    [Serializable]
    [Flags]
    [System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.6.81.0")]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public enum LantavoPackageFileTypes
    {
        Unknown= 0x1,
        Msi = 2,
    }
}
