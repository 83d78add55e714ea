/*
 * Records a file's last write time so callers can check whether it changed after MarkUpToDate.
 * IsUpToDate is false until the file is marked, after MarkOutOfDate, or once the write time
 * differs.
 */
using System.IO;

public class LazyFile
{
    public readonly string Path;

    private string lastKnownModifiedTime = null;

    public LazyFile(string path)
    {
        Path = path;
    }

    private string GetLastModifiedTime()
    {
        return new FileInfo(Path).LastWriteTimeUtc.ToBinary().ToString();
    }

    public bool IsUpToDate()
    {
        return !string.IsNullOrEmpty(lastKnownModifiedTime) && 
            GetLastModifiedTime() == lastKnownModifiedTime;
    }

    public void MarkOutOfDate()
    {
        lastKnownModifiedTime = null;
    }

    public void MarkUpToDate()
    {
        lastKnownModifiedTime = GetLastModifiedTime();
    }
}
