/*
 * Opens the url set in the inspector through Application.OpenURL when OpenURL is called.
 */
using UnityEngine;

public class URLIntegration : MonoBehaviour
{
    public string url;

    public void OpenURL()
    {
        Application.OpenURL(url);
    }
}
