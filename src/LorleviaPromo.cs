/*
 * Shows a cross-promotion banner for another app, at most once per launch count. Start skips
 * everything when the current launch count matches the one stored when a banner was last closed.
 * Otherwise GetPromoData posts this app's identifier, parses the reply into PromoUnits and picks
 * the first app that is neither this one nor marked as seen, and LoadBanner then downloads its
 * image before revealing the panels. Closing or following the banner marks that app as seen and
 * records the launch count, and a network error destroys the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LorleviaPromo : MonoBehaviour {
    public Image bannerImage;
    public Text promoText;
    public GameObject invPanel;
    public GameObject bannerContainer;

    public string imageURL;
    public string gameURL;

    public string promo_app_id;

    private int numLaunch;

    [System.Serializable]
    public class PromoUnit
    {
        public string app_id;
        public string text;
        public string img_url;
    }

    /// <summary>
    /// Parsed units are appended to whatever the inspector already placed in this list.
    /// </summary>
    public List<PromoUnit> PromoUnits;

    void Start()
    {
        numLaunch = DataController.data.numLaunch;

        // Closing the banner on launch 3 stores 3, so a scene reload during that launch skips it,
        // and launch 4 tries again.
        if (numLaunch == PlayerPrefs.GetInt("last_num_launch"))
        {
            DeleteBanner();
            return;
        }

        StartCoroutine("GetPromoData");
    }

    void OnGUI(){
    }

    IEnumerator GetPromoData()
    {
        WWWForm postData = new WWWForm();
        postData.AddField("app_id", Application.identifier);

        WWW www = new WWW("http://promo.example/index.php?route=product/manufacturer", postData);

        yield return www;

        // Any non-empty error destroys the object without showing the panels.
        if (www.error != null && www.error != string.Empty)
        {
            Debug.Log(www.error);
            Destroy(gameObject);
        }
        else
        {
            // Each entry in the response is "app_id;text;img_url", and entries are separated by
            // "</br>". An entry with fewer than three fields is skipped, and any extra fields are
            // ignored.
            string[] result = www.text.Split(new string[] { "</br>" }, System.StringSplitOptions.RemoveEmptyEntries);

            foreach (string s in result)
            {
                string[] fields = s.Split(new char[] { ';' }, System.StringSplitOptions.None);
                if (fields.Length < 3)
                {
                    continue;
                }
                PromoUnit pu = new PromoUnit();

                pu.app_id = fields[0];
                pu.text = fields[1];
                pu.img_url = fields[2];

                PromoUnits.Add(pu);
            }

            foreach(PromoUnit pu in PromoUnits)
            {
                // PlayerPrefs is keyed by the promoted app's id, and a value of 1, written by
                // CloseBanner, means that app was already promoted.
                if (pu.app_id != Application.identifier && PlayerPrefs.GetInt(pu.app_id, 0) == 0)
                {
                    promo_app_id = pu.app_id;
                    imageURL = pu.img_url;
                    // The id is percent-escaped before it is placed in the store URI.
                    gameURL = "market://details?id=" + System.Uri.EscapeDataString(pu.app_id);
                    Debug.Log(gameURL);
                    promoText.text = pu.text;
                    StartCoroutine("LoadBanner");
                    // The loop stops at the first eligible unit, so the order of the list sets
                    // priority.
                    yield break;
                }
            }

            Debug.Log("No promo to show!");
            // CloseBanner still records the launch count here, so no further request is made until
            // the next launch.
            CloseBanner();
        }
    }

    IEnumerator LoadBanner()
    {
        // The sprite wraps this texture before the download, and LoadImageIntoTexture later fills
        // the same texture, so the banner shows the image without building a new sprite.
        Texture2D newTex = new Texture2D(512, 512, TextureFormat.ARGB32, false);
        Sprite newSprite = Sprite.Create(newTex, new Rect(0, 0, 512, 512), new Vector2(0, 0), 100);
        bannerImage.sprite = newSprite;
        // The body runs once: it either breaks after loading or exits on error.
        while (true)
        {
            WWW www = new WWW(imageURL);
            yield return www;
            if (www.error != null && www.error != string.Empty)
            {
                Debug.Log(www.error);
                Destroy(gameObject);
                yield break;
            }
            www.LoadImageIntoTexture(newTex);

            // The panels are shown only after the image request has succeeded.
            invPanel.SetActive(true);
            bannerContainer.SetActive(true);
            break;
        }
    }

    public void DeleteBanner()
    {
        invPanel.SetActive(false);
        bannerContainer.SetActive(false);
        Destroy(this.gameObject);
    }
    
    public void CloseBanner()
    {
        DeleteBanner();
        // Destroy takes effect at the end of the frame, so these PlayerPrefs writes still run
        // after DeleteBanner.
        PlayerPrefs.SetInt(promo_app_id, 1);
        PlayerPrefs.SetInt("last_num_launch", DataController.data.numLaunch);
    }

    public void GoPromoGame()
    {
        Application.OpenURL(gameURL);
        CloseBanner();
    }
}
