/// <summary>
/// One entry of the update manifest: Name, Fileversion, IsNextVersionAvailable and LocalPath come
/// from the manifest, Localversion from the installed file (empty while there is none). The
/// Launcher and the Updater share this file.
/// </summary>
internal class exeversions
{
    internal string Name { get; set; }

    internal string Fileversion { get; set; }

    internal string IsNextVersionAvailable { get; set; }

    internal string LocalPath { get; set; }

    internal string Localversion { get; set; } = string.Empty;
}
