/*
 * XML declaration node exposing version, encoding and standalone; only version is read-only.
 */
using System;

namespace Newtonsoft.Json.Converters
{
    internal interface IXmlDeclaration : IXmlNode
    {
        string Version { get; }

        string Encoding { get; set; }

        string Standalone { get; set; }
    }
}
