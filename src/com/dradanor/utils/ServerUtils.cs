/*
 * Checks whether the device has a network route and posts a local file to a URL as a form upload,
 * one upload at a time. The first instance to run Awake becomes the shared Instance. Callers use
 * UploadFile on it, which starts a coroutine that reads the file, sends the form, waits for the
 * reply, then runs the success or error callback and raises Event_FileUploaded. The
 * uploadingInProgress flag is shared by UploadFile and the coroutine, so a call made while an
 * upload is running does nothing and runs no callback.
 */
using UnityEngine;
using System.Collections;
using System.IO;

namespace  com.dradanor.utils
{

    public class ServerUtils : MonoBehaviour
    {
        public const string FILETYPE_PNG = "image/png";

        /// <summary>
        /// Set by the first Awake; any later copy destroys its own GameObject.
        /// </summary>
        public static ServerUtils Instance { get; private set;}

        public delegate void ServerUtils_FileUploaded();
        public static event ServerUtils_FileUploaded Event_FileUploaded;

        /// <summary>
        /// Set when the coroutine starts and cleared only at its very end.
        /// </summary>
        private bool uploadingInProgress = false;
		
		private static bool debugEnable = false;

        public static bool IsConnectedToInternet()
        {
            bool isConnectedToInternet = false;

            // Only carrier data or local network counts as connected; NotReachable gives false.
            if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork ||
                Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
            {
                isConnectedToInternet = true;
            }
            if (Debug.isDebugBuild && debugEnable) Debug.Log ("ServerUtils: IsConnectedToInternet() fn : isConnectedToInternet: " + isConnectedToInternet);

            return isConnectedToInternet;
        }

        public void UploadFile(string fullpathAndFilename, string filename, string url, string fileUploadKey, string fileType, System.Action actionSuccess = null, System.Action actionError = null)
        {
            // If an upload is already running, the request is dropped and neither callback runs.
            if (!uploadingInProgress)
            {
                StartCoroutine(PollUploadFile(fullpathAndFilename, filename, url, fileUploadKey, fileType, actionSuccess, actionError));
            }
        }

        void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                // Destroys the whole GameObject, so any other components on the duplicate go with
                // it.
                Destroy(this.gameObject);
            }
        }

        IEnumerator PollUploadFile(string fullpathAndFilename, string filename, string uploadURL, string fileUploadKey, string fileType, System.Action actionSuccess, System.Action actionError)
        {
            if (!uploadingInProgress)
            {
                if (debugEnable) Debug.Log(gameObject.name + ": PollUploadFile: fullpathAndFilename:" + fullpathAndFilename + " , uploadURL: " + uploadURL);

                uploadingInProgress = true;
                bool success = false;

                // create the form to send
                WWWForm form = new WWWForm();
                byte[] bytes;

                // add the file binary if it exists
                if (!string.IsNullOrEmpty(fullpathAndFilename) && System.IO.File.Exists(fullpathAndFilename))
                {
                    bytes = System.IO.File.ReadAllBytes(fullpathAndFilename);
                    if (debugEnable) Debug.Log(gameObject.name + ": PollUploadFile: bytes.Length: " + bytes.Length);

                    // The bytes go under the given field name, with the given
                    // filename and MIME type, for example FILETYPE_PNG.
                    form.AddBinaryData(fileUploadKey, bytes, filename, fileType);
                }
                else
                {
                    if (debugEnable) Debug.Log(gameObject.name + ": PollUploadFile: DOES NOT EXIST: " + fullpathAndFilename);
                }

                // generate and send the request
                WWW upload = new WWW(uploadURL, form);
                // The coroutine resumes here only after the request has finished or failed.
                yield return upload;       // wait for the http request to complete before continuing

                // check whether an error occurred
                if (string.IsNullOrEmpty(upload.error))
                {
                    if (debugEnable) Debug.Log(gameObject.name + ": PollUploadFile: upload done :" + upload.text);
                    success = true;
                }
                else
                {
                    if (debugEnable) Debug.Log(gameObject.name + ": PollUploadFile: Error during upload: " + upload.error);
                }

                // broadcast the result
                if (success)
                {
                    if (actionSuccess != null)
                    {
                        if (debugEnable) Debug.Log(gameObject.name + ": PollUploadFile: actionSuccess :");
                        actionSuccess();
                    }
                }
                else
                {
                    if (actionError != null)
                    {
                        if (debugEnable) Debug.Log(gameObject.name + ": PollUploadFile: actionError :");
                        actionError();
                    }
                }

                // Raised after the per-call callback, whether the upload succeeded or failed.
                if (Event_FileUploaded != null)
                {
                    if (debugEnable) Debug.Log(gameObject.name + ": PollUploadFile: Event_FileUploaded :");
                    Event_FileUploaded();
                }

                // clean up
                bytes = null;
                if (upload != null)
                {
                    upload.Dispose();
                    upload = null;
                }

                // Cleared after the callbacks and the event, so a callback that calls UploadFile
                // again is ignored because the flag is still true at that point.
                uploadingInProgress = false;
            }
        }
    }

}
