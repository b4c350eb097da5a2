/*
 * Shows either a video or an image on a sphere, chosen by the file extension in an open message.
 * Open parses the JSON into MqttOpen and switches between VideoObj and ImageObj. It then either
 * hands the path to the AVPro MediaPlayer or fetches it over HTTP with BestHTTP. The download
 * callback loads the bytes into a reused texture and puts it on ImageSphere's material. MqttHelper
 * reaches this class through Instance, which is set in Awake.
 */
using UnityEngine;
using RenderHeads.Media.AVProVideo;
using BestHTTP;

public class Scene : MonoBehaviour
{
    public static Scene Instance;

    public GameObject VideoObj;
    public GameObject ImageObj;
    public MediaPlayer MediaPlayer;
    public MeshRenderer ImageSphere;
    void Awake()
    {
        // If several Scene objects exist, the last one to wake wins.
        Instance = this;
    }

    void Update()
    {
        // Runs only while the player's parent is active and playing; for a 60000 ms video,
        // playback rewinds once the current time reaches 30000 ms.
        if (MediaPlayer.transform.parent.gameObject.activeSelf && MediaPlayer.Control.IsPlaying() && MediaPlayer.Control.GetCurrentTimeMs() >= (MediaPlayer.Info.GetDurationMs() / 2f))
        {
            MediaPlayer.Control.Rewind();
        }
    }

    bool isImage(string fn)
    {
        // Lowercasing makes the check case-insensitive: "photo.JPG" counts as an image, while
        // ".gif" or a path with no extension goes to the video branch.
        fn = fn.ToLower();
        if (fn.EndsWith(".jpg") || fn.EndsWith(".png") || fn.EndsWith(".jpeg"))
        {
            return true;
        }

        return false;
    }

    public void Open(string json)
    {
        // A message without a path leaves o.path null, and isImage then throws when it lowercases
        // it.
        var o = JsonUtility.FromJson<MqttOpen>(json);

        if (isImage(o.path))
        {
            VideoObj.SetActive(false);
            ImageObj.SetActive(true);

            DownloadImages(o.path);
            print(o.path);
        }
        else
        {
            VideoObj.SetActive(true);
            ImageObj.SetActive(false);

            // The final true starts playback once the file is opened.
            MediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, o.path, true);
        }
        
    }

    public void Control(string json)
    {
        print(json);
    }


    private void DownloadImages(string url)
    {
        if (LoadTexture == null)
        {
            // The texture is created once and reused for every download; LoadImage resizes it to
            // the decoded image, so 4000 x 2000 is only the starting size.
            LoadTexture = new Texture2D(4000, 2000);
        }
        HTTPRequest request = new HTTPRequest(new System.Uri(url), ImageDownloaded);
        // The Tag carries the target texture through to the callback.
        request.Tag = LoadTexture;
        request.Send();
    }

    public Texture2D LoadTexture;
    void ImageDownloaded(HTTPRequest req, HTTPResponse resp)
    {
        switch (req.State)
        {
            // The request finished without any problem.
            case HTTPRequestStates.Finished:
                // A request can finish with an error status; only a success replaces the texture,
                // otherwise the sphere keeps its previous image.
                if (resp.IsSuccess)
                {
                    Texture2D LoadTexture = req.Tag as Texture2D;
                    LoadTexture.LoadImage(resp.Data);
                    ImageSphere.material.mainTexture = LoadTexture;
                    print("done");
                }
                else // Something went wrong
                {
                    Debug.LogWarning(string.Format("Request finished Successfully, but the server sent an error. Status Code: {0}-{1} Message: {2}",
                                                            resp.StatusCode,
                                                            resp.Message,
                                                            resp.DataAsText));
                }
                break;

            // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
            case HTTPRequestStates.Error:
                Debug.LogError("Request Finished with Error! " + (req.Exception != null ? (req.Exception.Message + "\n" + req.Exception.StackTrace) : "No Exception"));
                break;

            // The request aborted, initiated by the user.
            case HTTPRequestStates.Aborted:
                Debug.LogWarning("Request Aborted!");
                break;

            // Connecting to the server is timed out.
            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError("Connection Timed Out!");
                break;

            // The request didn't finished in the given time.
            case HTTPRequestStates.TimedOut:
                Debug.LogError("Processing the request Timed Out!");
                break;
        }
    }

}
