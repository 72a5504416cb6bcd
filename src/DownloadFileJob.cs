/*
 * Downloads one file from a URL to a local path as a background job and reports the result through
 * a flag. ThreadFunction installs a certificate check and starts an asynchronous WebClient
 * download. DownloadFileCompleted records any error and then sets DownloadCompleted. Update polls
 * that flag and calls OnFinished once it is set. Set downloadURL and targetPathAndFilename before
 * the job runs.
 */
using System;




public class DownloadFileJob : ThreadedJob
{
    /// <summary>
    /// Lock for downloadCompleted, which the WebClient completion callback writes and Update reads.
    /// </summary>
    object m_Handle = new object();
    System.UriKind kind;
    public string downloadURL = string.Empty;
    public string targetPathAndFilename = string.Empty;
    public bool downloadCompleted = false;
    public bool errorOccured = false;
    public string errorMessage = string.Empty;

    public DownloadFileJob()
    {

    }

    /// <summary>
    /// thread safe DownloadCompleted
    /// </summary>
    public bool DownloadCompleted
    {
        get
        {
            bool returnValue;
            lock (m_Handle)
            {
                returnValue = this.downloadCompleted;
            }
            return returnValue;
        }

        set
        {
            lock (m_Handle)
            {
                this.downloadCompleted = value;
            }

        }

    }

    /// <summary>
    /// Downloads the file completed.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">E.</param>
    private void DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
    {
        // The error fields are written before the flag, so read them only after Update has
        // returned true.
        errorOccured = (e.Error != null) ? true : false;
        errorMessage = errorOccured ? e.Error.Message : string.Empty;
        DownloadCompleted = true;
    }

    /// <summary>
    /// Threads the function.
    /// </summary>
    protected override void ThreadFunction()
    {
        // ServicePointManager is static, so this callback serves every connection in the process,
        // not only this client's.
        System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CallBackFromTrustCertificate);
        System.Net.WebClient client = new System.Net.WebClient();
        client.Credentials = System.Net.CredentialCache.DefaultCredentials;
        client.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(DownloadFileCompleted);
        // Returns at once. If downloadURL is empty or relative, the Uri constructor throws, the
        // download never starts and DownloadCompleted stays false.
        client.DownloadFileAsync(new Uri(downloadURL, UriKind.Absolute), targetPathAndFilename);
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
        //do post processing In your derived class.
    }


    public override bool Update()
    {
        if (DownloadCompleted)
        {
            OnFinished();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Validates the certificate of the download server
    /// </summary>
    public bool CallBackFromTrustCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate x509Certificate, System.Security.Cryptography.X509Certificates.X509Chain x509Chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
    {
        // A missing certificate or chain, an unavailable remote certificate or a host name
        // mismatch is refused before the issuer is checked.
        if (x509Certificate == null || x509Chain == null
            || (sslPolicyErrors & (System.Net.Security.SslPolicyErrors.RemoteCertificateNotAvailable | System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch)) != System.Net.Security.SslPolicyErrors.None)
        {
            return false;
        }

        string issuer = x509Certificate.Issuer;
        string subject = x509Certificate.Subject;
        bool isTrusted = false;

        // Trust rests on text matches in the issuer and subject. Any other certificate is refused,
        // even one with no policy errors.
        if (issuer.Contains("Amazon") && subject.Contains("*.bookstore.example"))
        {
            isTrusted = true;
            // The only error left here is a chain error. Each chain status other than
            // RevocationStatusUnknown rebuilds the chain with online revocation checks over the
            // whole chain and a one-minute fetch timeout. For example, if every status is
            // RevocationStatusUnknown, nothing is rebuilt and the certificate stays trusted.
            if (sslPolicyErrors != System.Net.Security.SslPolicyErrors.None)
            {
                for (int i = 0; i < x509Chain.ChainStatus.Length; i++)
                {
                    if (x509Chain.ChainStatus[i].Status != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.RevocationStatusUnknown)
                    {
                        x509Chain.ChainPolicy.RevocationFlag = System.Security.Cryptography.X509Certificates.X509RevocationFlag.EntireChain;
                        x509Chain.ChainPolicy.RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.Online;
                        x509Chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
                        x509Chain.ChainPolicy.VerificationFlags = System.Security.Cryptography.X509Certificates.X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown
                            | System.Security.Cryptography.X509Certificates.X509VerificationFlags.IgnoreEndRevocationUnknown
                            | System.Security.Cryptography.X509Certificates.X509VerificationFlags.IgnoreRootRevocationUnknown;
                        bool chainIsValid = x509Chain.Build((System.Security.Cryptography.X509Certificates.X509Certificate2)x509Certificate);
                        // One failed rebuild makes the result false, and later passes cannot set
                        // it back.
                        if (!chainIsValid)
                        {
                            isTrusted = false;
                        }
                    }
                }
            }
        }
        return isTrusted;
    }
}
