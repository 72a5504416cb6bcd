using UnityEngine;

public class UnzipThreadJob : ThreadedJob
{
    public int unzipResult = 0;
    public string sourceZipArchive = string.Empty;
    public string targetOutPath = string.Empty;
    public string bookName = string.Empty;
    int[] progress = new int[1];
    int[] progress2 = new int[1];

    public UnzipThreadJob()
    { }

    /// <summary>
    /// Threads the function.
    /// </summary>
    protected override void ThreadFunction()
    {
        this.unzipResult = lzip.decompress_File(sourceZipArchive, targetOutPath, progress, null, progress2);
    }

    /// <summary>
    /// Ons the finished.
    /// override this function for any post processing task
    /// NOTE: this function is only called if the job was run through the Update function
    /// you'll have to setup your own eventing system or messaging queue to get the 
    /// job done outside the main thread
    /// </summary>
    protected override void OnFinished()
    {
        //do post processing In your derived class.  Not Used here
    }
}
