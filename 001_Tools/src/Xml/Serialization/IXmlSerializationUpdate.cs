/*
 * Contract and result codes for upgrading deserialized objects. An implementer exposes its stored
 * Version and the RequestVersion it should reach, maps a version through GetNewVersion, and
 * applies it with Update, which reports NoChanges or Updated.
 */
using System;

namespace Tools.Xml.Serialization
{
    public enum SerializationUpdateError
    {
        UpdateFailed,
        NewestVersion,
        UnupdateVersion
    }

    public enum SerializationUpdateStatus
    {
        NoChanges,
        Updated
    }

    /// <summary>
    /// Serializovana trieda, ktoru Serialization.Deserialize po nacitani aktualizuje na RequestVersion.
    /// </summary>
    public interface IXmlSerializationUpdate
    {
        string Version { get; set; }
        string RequestVersion { get; }
        Version GetNewVersion(Version version);
        SerializationUpdateStatus Update(Version newVersion);
    }
}
