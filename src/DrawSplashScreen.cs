/*
 * Plays a splash sequence. A full-screen white overlay drawn in OnGUI rises to opaque, the
 * GUITexture is swapped for a logo sized to the screen, and then the overlay clears, with isReady
 * turning true a second later. FadeOut raises the overlay's opacity and FadeIn lowers it.
 */
using UnityEngine;
using System.Collections;

public class DrawSplashScreen : MonoBehaviour
{
    public bool isReady = false;
    private Texture2D _splashScreen;
    private GameObject _backgroundColor;
    private float _splashOpacity = 0.0f;

    void RefreshAspect()
    {
        float _aspectRatio = 1.0f / Camera.main.aspect;

        // Keeps the texture's pixel aspect: x scale = y scale × texture width/height ÷ camera
        // aspect. For example, y .5 with a 512×256 texture at a 16:9 aspect gives x .5625.
        transform.localScale = new Vector3(transform.localScale.y * _aspectRatio * guiTexture.texture.width / guiTexture.texture.height, transform.localScale.y, transform.localScale.z);
        transform.position = transform.localPosition;
    }

    private void Awake()
    {
        _backgroundColor = GameObject.Find("BackgroundColor");
        _splashScreen = new Texture2D(1, 1);
        _splashScreen.SetPixel(0, 0, Color.white);
        _splashScreen.Apply();

        RefreshAspect();

        // Runs after 0.1 s and does nothing if UiCamera is still null at that point.
        Invoke("SetUiCameraCullingMask", .1f);

        StartCoroutine("ChangeSplashScreens");
    }

    private void SetUiCameraCullingMask()
    {
        if (GalvoTix.CameraManager.UiCamera)
        {
            // Renders only layers 14 and 19.
            GalvoTix.CameraManager.UiCamera.cullingMask = (1 << 14) | (1 << 19);
        }
    }

    private IEnumerator ChangeSplashScreens()
    {
        yield return StartCoroutine("FadeOut");

        guiTexture.texture = Resources.Load("Textures/Misc/mogaMechaLogo", typeof(Texture)) as Texture;
        // With zero scale, the pixelInset alone sets the on-screen size.
        transform.localScale = Vector3.zero;


        float hRatio = .88f;
        float percOfWidth = .7f;
        // A centred box 70% of screen width wide and 88% of that tall.
        guiTexture.pixelInset = new Rect(-percOfWidth / 2f * Screen.width, -percOfWidth / 2f * Screen.width * hRatio, percOfWidth * Screen.width, percOfWidth * Screen.width * hRatio);
        guiTexture.enabled = true;

        yield return StartCoroutine("FadeIn");
        yield return new WaitForSeconds(1f);
        isReady = true;
    }
    private IEnumerator FadeIn()
    {
        _backgroundColor.SetActive(true);

        // The background is shown and held for a second before the overlay clears.
        yield return new WaitForSeconds(1f);
        while (_splashOpacity > 0.0f)
        {
            _splashOpacity -= 0.1f;
            _splashScreen.SetPixel(0, 0, new Color(1.0f, 1.0f, 1.0f, _splashOpacity));
            _splashScreen.Apply();

            yield return null;
        }
    }

    private IEnumerator FadeOut()
    {

        // Opacity changes by 0.1 per frame, so each fade takes about ten frames.
        while (_splashOpacity < 1.0f)
        {
            _splashOpacity += 0.1f;
            _splashScreen.SetPixel(0, 0, new Color(1.0f, 1.0f, 1.0f, _splashOpacity));
            _splashScreen.Apply();

            yield return null;
        }
    }
    private void OnDestroy()
    {
        Destroy(_backgroundColor);
    }

    void OnGUI()
    {
        if (_splashOpacity > 0.0f)
        {
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), _splashScreen);
        }
    }
}
