/*
 * Floating tooltip panel that follows the mouse or anchors to given transforms. ShowItem sets the
 * text, image size and offset, and resets the extras. When delayTime is non-zero it shows the
 * panel at zero scale. Update counts the unscaled delay down, restores the scale, sizes the Extras
 * panel, repositions every frame and shows Extras only while Shift is held. ShowTooltipGlobal
 * fills one tooltip, or a pair for comparing two cargo items, and SetAltSpaceShip lays weapon-slot
 * markers over a ship image. tooltipIndex tells a pair apart by offsetting the pivot and the
 * image.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tooltip : MonoBehaviour
{
    public int tooltipIndex;
    public Sprite sprite;
    public GameObject weaponSlotPlacement;
    public bool showExtras;
    public bool showImageText;
    public Transform transXAnchor, transYAnchor;

    /// <summary>
    /// Static, so it is shared by all tooltips; SetPosition shrinks it when a tooltip would pass 90
    /// percent of the screen height.
    /// </summary>
    public static Vector3 scale = Vector3.one * 0.95f;
    public static float delayTime = 0.3f;
    /// <summary>
    /// Counts down in unscaled time so the reveal also happens while the game is paused. It is
    /// reset to 0.1 after each reveal, so the Extras resize repeats every tenth of a second.
    /// </summary>
    private float delayCount = 0.1f;
    private Transform imageTrans, slotsTrans;
    private Text mainText, extraText1, extraText2, imageText, topText, shiftExtraText;
    private GameObject extras;
    private bool center;

    void Start()
    {
        // A null imageTrans means Setup has not run. If ShowItem already ran Setup before Start,
        // Start leaves the panel active.
        if (imageTrans == null)
        {
            Setup();
            gameObject.SetActive(false);
        }
    }

    void Setup()
    {
        imageTrans = transform.Find("Image");        
        imageText = imageTrans.Find("Text").GetComponent<Text>();
        mainText = transform.Find("Text").GetComponent<Text>();
        extraText1 = transform.Find("ExtraText1").GetComponent<Text>();
        extraText2 = transform.Find("ExtraText2").GetComponent<Text>();
        extras = transform.Find("Extras").gameObject;
        shiftExtraText = extras.transform.Find("Text").GetComponent<Text>();
        topText = transform.Find("TopText").GetChild(0).GetComponent<Text>();

        // The top text is shown only on a tooltip with a non-zero index.
        if (tooltipIndex == 0) { topText.transform.parent.gameObject.SetActive(false); }
        else { topText.transform.parent.gameObject.SetActive(true); }
        slotsTrans = transform.Find("Extras").Find("Slots");
    }

    public void SetAltSpaceShip(GameObject shipModelGO)
    {
        if(imageTrans == null) { Setup(); }

        ShipModel shipModel = shipModelGO.GetComponent<ShipModel>();        
        sprite = shipModel.data.image;
        extras.transform.Find("Image").GetComponent<Image>().sprite = sprite;

        GameObject go;
        float scaleFactor = shipModel.data.drawScale;
        Transform weaponSlots = shipModelGO.transform.Find("WeaponSlots");
        // One marker per child of WeaponSlots. Existing markers under Slots are reused and only
        // missing ones are instantiated.
        for (int i = 0; i < weaponSlots.childCount; i++)
        {            
            WeaponTurret wT = weaponSlots.GetChild(i).GetComponent<WeaponTurret>();
            Vector3 pos = weaponSlots.GetChild(i).transform.localPosition;
            if (i >= slotsTrans.childCount) { go = Instantiate(weaponSlotPlacement); go.transform.SetParent(slotsTrans, false); }
            else { go = slotsTrans.GetChild(i).gameObject; slotsTrans.GetChild(i).gameObject.SetActive(true); }

            Vector2 iconTranslate = wT != null ? wT.iconTranslate : Vector2.zero;
            // Built from the slot's local x and z plus the turret's icon offset, times drawScale
            // and 1.3 across or 1.25 up. For example, x 2 with drawScale 10 gives 26.
            go.transform.localPosition = new Vector3( (pos.x + iconTranslate.x) * scaleFactor* 1.3f, (pos.z + iconTranslate.y) * scaleFactor * 1.25f, 0);
            // With a turret only the button turns, by its base angle; a plain slot turns the whole
            // marker by its y angle.
            if (wT) { go.transform.Find("Button").eulerAngles = new Vector3(0, 0, -wT.baseDegree); }
            else { go.transform.eulerAngles = new Vector3(0, 0, -weaponSlots.GetChild(i).localEulerAngles.y); go.transform.Find("Button").eulerAngles = new Vector3(0, 0, 0); }
            go.GetComponent<WeaponPlaceSlot>().Setup(wT);
            
            bool shouldEnable = false;
            if (wT) { shouldEnable = wT.totalSpace > 0; }
            go.transform.Find("Capacity").gameObject.SetActive(shouldEnable);
            if (shouldEnable)
            {
                // "0.#" drops a zero fraction, so 4 reads "4" and 2.5 reads "2.5".
                go.transform.Find("Capacity").GetComponentInChildren<Text>().text = wT.totalSpace.ToString("0.#");
            }
            // Kept at zero world rotation so the capacity label stays upright on rotated markers.
            go.transform.Find("Capacity").transform.eulerAngles = Vector3.zero;
        }
        // Hides markers left over from a ship with more slots.
        for (int i = weaponSlots.childCount; i < slotsTrans.childCount; i++)
        {
            slotsTrans.GetChild(i).gameObject.SetActive(false);
        }

        showExtras = true;
    }

    void Update()
    {
        if (delayCount > 0) { delayCount -= Time.unscaledDeltaTime; }

        if(delayCount <= 0)
        {
            transform.localScale = scale;

            // Extras is 342 high when there is no shift text; otherwise it matches the tooltip's
            // height.
            float newHeight = shiftExtraText.text == string.Empty ? 342 : GetComponent<RectTransform>().sizeDelta.y;
            extras.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(extras.transform.GetComponent<RectTransform>().sizeDelta.x, newHeight);

            delayCount = 0.1f;
        }

        SetPosition();
        extras.SetActive(showExtras && Input.GetButton("Shift"));
    }

    public void ShowExtras(string text1, string text2)
    {
        // Short form: appends two line breaks to the main text and clears the shift text.
        ShowExtras(text1, text2, "\n\n", string.Empty);
    }

    public void ShowExtras(string text1, string text2, string lineBreak, string shiftHoldText)
    {
        extraText1.text = text1; extraText2.text = text2;
        // Must follow ShowItem, which overwrites mainText and clears all the extra texts.
        mainText.text += lineBreak;
        shiftExtraText.text = shiftHoldText;
    }

    public void ShowTopText(string text)
    {
        if(topText == null) { Setup(); }
        topText.text = text;
    }

    public static void ShowTooltipGlobal(GenericCargoItem genItem, GenericCargoItem genItem2, Tooltip tooltip1, Tooltip tooltip2, Transform anchorXToTransform = null, Transform anchorYToTransform = null)
    {
        // tooltip1 describes genItem. tooltip2 is filled when genItem2 exists or a ship comparison
        // produced text.
        bool showSecond = genItem2 != null;
        bool bigImage = false;
        bool center = false;
        // Blank padding reserves space for the small icon; it is cleared when there is no sprite
        // or for ships.
        string textStart = "<size=12>               </size>";
        tooltip1.sprite = genItem.sprite;
        if (tooltip1.sprite == null) { textStart = ""; }

        string extra1 = ""; string extra2 = ""; string extraBigText = ""; string secondText = ""; string lineBreak = ""; string lineBreak2 = ""; string extraText1 = ""; string extraText2 = "";
        #region Data Loading
        // Both tooltips get ship layouts with a large centred image, so this branch reads genItem2
        // and needs it set.
        if (genItem.itemType == ItemEntry.ENTRY_SHIP)
        {            
            textStart = "";
            bigImage = true;
            center = true;
            // Prefab ids are padded to two digits, so id 7 loads ShipModel07.
            tooltip1.SetAltSpaceShip(ObjManager.GetShip("Ship Models/ShipModel" + genItem.itemID.ToString("D2")));
            tooltip1.showImageText = true; extraText2 = ShipDB.GetModel(genItem.itemID).GetExtraText();

            extra1 = GenData.GetShipUnlockString(genItem.itemID);

            tooltip2.SetAltSpaceShip(ObjManager.GetShip("Ship Models/ShipModel" + genItem2.itemID.ToString("D2")));
            tooltip2.showImageText = true; secondText = ShipDB.GetModel(genItem2.itemID).GetExtraText();

            tooltip2.ShowTopText(Lang.Get(5, 272));
            extraBigText = GenData.GetShipUnlockString(genItem2.itemID);
        }
        else
        {
            tooltip1.showExtras = false;
            tooltip1.showImageText = false;
            tooltip2.showExtras = false;
            tooltip2.showImageText = false;
            if (genItem.itemType == 1)
            {
                extra1 = ColorSys.gray + Lang.Get(5, 151) + ": </color><b>" + genItem.space + "</b>";
                extra2 = GameData.data.weaponList[genItem.itemID].GetWeaponType(ColorSys.infoText2);
                lineBreak = "\n";
            }
            if (genItem.itemType == 2)
            {
                tooltip2.ShowTopText(Lang.Get(5, 273));
                extra1 = " "; extra2 = EquipmentDB.GetEquipment(genItem.itemID).GetEquipmentType(ColorSys.infoText2);
                lineBreak = "\n";
                if (showSecond)
                {
                    extraBigText = " "; extraText1 = EquipmentDB.GetEquipment(genItem2.itemID).GetEquipmentType(ColorSys.infoText2);
                    lineBreak2 = "\n\n";
                }
            }
        }

        if (genItem.itemType == ItemEntry.ENTRY_ITEM && genItem.itemID == 54 ||
            genItem.itemType == ItemEntry.ENTRY_ITEM) { center = true; }
        #endregion

        tooltip1.ShowItem(textStart + genItem.str, bigImage, center, anchorXToTransform, anchorYToTransform);
        // Extras are added only when there is an extra line or ship extra text.
        if (extra1 != "" || extraText2 != "") { tooltip1.ShowExtras(extra1, extra2, lineBreak, extraText2); }

        if (showSecond || secondText != "")
        {
            tooltip2.sprite = genItem2.sprite;
            tooltip2.ShowItem(textStart + genItem2.str, bigImage, center, anchorXToTransform, anchorYToTransform);
            if (extraBigText != "") { tooltip2.ShowExtras(extraBigText, extraText1, lineBreak2, secondText); }            
        }
    }

    public void ShowItem(string text, bool bigImage, bool screenCenter = false)
    {
        ShowItem(text, bigImage, screenCenter, null, null);
    }

    public void ShowItem(string text, bool bigImage, bool screenCenter, Transform anchorXToTransform, Transform anchorYToTransform)
    {
        if (imageTrans == null) { Setup(); }
        extraText1.text = ""; extraText2.text = ""; shiftExtraText.text = "";
        extras.SetActive(showExtras && Input.GetButton("Shift"));
        imageText.gameObject.SetActive(showImageText);

        center = screenCenter;
        transXAnchor = anchorXToTransform;
        transYAnchor = anchorYToTransform;
        SetPosition();

        imageTrans.GetComponent<Image>().sprite = sprite;
        if (sprite != null) { imageTrans.GetComponent<Image>().enabled = true; }
        else { imageTrans.GetComponent<Image>().enabled = false; }
        mainText.text = text;

        Vector3 localPosition = imageTrans.GetComponent<RectTransform>().localPosition;
        if (bigImage)
        {
            // A big image is 128 wide at x 241 and a small one 50 wide at x 39, each moved 340
            // further per tooltipIndex.
            imageTrans.GetComponent<RectTransform>().sizeDelta = new Vector2(128, 128); localPosition.x = 241 + (tooltipIndex * 340);
        }
        else
        {
            imageTrans.GetComponent<RectTransform>().sizeDelta = new Vector2(50, 50); localPosition.x = 39 + (tooltipIndex * 340);
        }
        // On the right half the image moves left by 391 plus 680 per index; a small image at index
        // 0 goes from 39 to -352. X anchors then adjust it by +17, or by -34 on the left half.
        if (Input.mousePosition.x > Screen.width / 2f) 
        { 
            localPosition.x -= 391 + (tooltipIndex * 680); 
            if(transXAnchor != null) { localPosition.x += 17; }
        }
        else if(transXAnchor != null) { localPosition.x -= 34; }

        imageTrans.GetComponent<RectTransform>().localPosition = localPosition;

        // Zero scale keeps the panel invisible until Update's countdown restores it.
        if (delayTime == 0) { transform.localScale = scale; }
        else { transform.localScale = Vector3.zero; }
        delayCount = delayTime;
        gameObject.SetActive(true);
    }

    void SetPosition()
    {
        Vector3 mousePos = Input.mousePosition;
        // Each index moves the pivot one full width, so a second tooltip sits beside the first.
        float indexAdd = 1f * tooltipIndex;
        Vector2 outPivot;

        // On the left half a pivot just below zero places the panel right of and above the cursor.
        // On the right half a pivot past 1 places it to the left.
        if (mousePos.x < Screen.width / 2f)
        {
            outPivot = new Vector2(-0.1f - indexAdd, -0.1f);
            if (transXAnchor != null) { mousePos.x = transXAnchor.position.x; outPivot.x = -indexAdd; }
            if (transYAnchor != null) { mousePos.y = transYAnchor.position.y; outPivot.y = 1f; }
        }
        else
        {
            outPivot = new Vector2(1.05f + indexAdd, -0.1f);
            if (transXAnchor != null) { mousePos.x = transXAnchor.position.x; outPivot.x = 1 + indexAdd; }
            if (transYAnchor != null) { mousePos.y = transYAnchor.position.y; outPivot.y = 1f; }
        }

        float height = GetComponent<RectTransform>().sizeDelta.y;
        float totalHeight = height * scale.y;
        
        // Once the panel is taller than half the screen it switches to vertical centring, which
        // lasts until the next ShowItem resets center.
        if (totalHeight >= Screen.height / 2) { center = true; }

        if (totalHeight >= Screen.height * 0.9f)
        {
            // For example, height 1200 on a 1080 screen gives 1140 at scale 0.95, which exceeds
            // 972, so scale becomes 972/1200 = 0.81.
            scale = Vector3.one * ((Screen.height * 0.9f) / height);
        }

        // Centring follows the mouse's height, so a cursor at mid-screen gives pivot 0.5.
        // Otherwise, on the upper half, pivot 1.1 hangs the panel below the cursor.
        if (center && transYAnchor == null) { outPivot.y = Mathf.Lerp(-0.1f, 1.1f, (mousePos.y / Screen.height)); }
        else if(transYAnchor == null && mousePos.y > Screen.height / 2f) { outPivot.y = 1.1f; }
        GetComponent<RectTransform>().pivot = outPivot;
        transform.position = mousePos;                                        
    }
}
