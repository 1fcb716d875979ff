/*
 * Shows the results screen after a freight or passenger mission and pays out its reward. Opening
 * the panel builds a list of reward lines (base profit, perk bonus, passenger comfort) with their
 * coins, crystals and experience, and sums them into running totals. It then credits those totals
 * to the current profile and saves it. Finally it plays a chain of LeanTween animations: summary
 * rows, experience bonus, level bar, coin and crystal totals, and lastly enabling the continue
 * button. Every tween is kept in one list so that a tap can shorten them all at once.
 */
using System.Collections.Generic;
using Jalnovio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A pointer-down anywhere on the panel fast-forwards the running animations (see OnPointerDown).
/// </summary>
public class UIMissionCompleted : Panel, IPointerDownHandler {
    #region UI_FIELDS
    [Header("Mission fields")]
    public Text routeUI;
    public Text cargoUI;
    public Text distance;
    public Text time;
    public Image trainIcon;
    public RectTransform typeItemPrefab;
    public RectTransform typesGrid;
    public RectTransform typeItemEmptyPrefab;
    [Header("Profit fields")]
    public Text profitNameLabel;
    public Slider profitSlider;
    public GameObject profitCrystalsIcon;
    public Text profitCrystals;
    public GameObject profitCrystalsSpacing;
    public GameObject profitCoinsIcon;
    public Text profitCoins;
    public GameObject profitCoinsSpacing;
    public Text profitExp;
    public GameObject profitExpLabel;
    public GameObject profitExpSpacing;
    public Text totalJobProfit;
    public Text totalJobCrystals;
    public Text profileLevel;
    public Slider profileExp;
    public GameObject additionalPerksContainer;
    public Text additionalPerks;
    public Color positiveColor;
    public Color negativeColor;
    public GameObject levelUp;
    [Header("Other")]
    public GameObject profitInfoContainer;
    public GameObject summaryContainer;
    public RectTransform summaryItem;
    public RectTransform summaryItemsContainer;
    public GameObject continueButton;
    public GameObject perfectDrive;
    public Text perfectDriveProfit;
    public GameObject levelBonus;
    public Text levelBonusProfit;
    public int perfectDriveProfitValue;
    public int levelBonusProfitValue;
    public AudioClip cash;
    #endregion

    /// <summary>
    /// Duration of each step in the per-item animation path; the summary chain uses animationLength
    /// instead.
    /// </summary>
    public float animationTime = 5f;
    public int maxExpValue = 100;
    /// <summary>
    /// Index into items for the per-item path; it only moves forward, from OnComplete or from its
    /// delayed call.
    /// </summary>
    int currentAnimationIndex;
    /// <summary>
    /// Reward lines in display order. The first entry is always the mission profit line, and the
    /// level-boost experience is added to it.
    /// </summary>
    List<MissionCompleteDetailsItem> items = new List<MissionCompleteDetailsItem>();
    /// <summary>
    /// totalCoins sums coins times multiplier. totalCoinsPositive sums coins from lines with a
    /// positive multiplier, plus the comfort line unconditionally, and serves as the denominator
    /// for the profit slider.
    /// </summary>
    int totalCoins, totalCoinsPositive, totalCrystals, totalExp;
    /// <summary>
    /// Every tween started for this panel, so a tap can shorten all of them; the list is cleared on
    /// each ShowPanel.
    /// </summary>
    List<LTDescr> currentDscr = new List<LTDescr>();
    float currentSliderValue;
    /// <summary>
    /// startExp is the experience captured before GrantReward, so the level bar can animate from
    /// the old value to the new one.
    /// </summary>
    int currentTotalCoins, currentTotalExp, currentTotalCrystals, startExp;
    int currentLevel;
    int currentPerks;
    /// <summary>
    /// ShowPanel treats a non-null freightMission as a freight run and otherwise uses pasMission.
    /// </summary>
    MissionSlot freightMission;
    PasMission pasMission;
    public Color inactiveButtonColor;
    public Color activeButtonColor;
    LTDescr tmpDscr;
    int timeVal;

    public float animationLength = 1f;
    public float animationDelay = 0.1f;

    /// <summary>
    /// ShowPanel runs first, so the reward is computed, credited and saved before the base panel
    /// opens.
    /// </summary>
    public override void Open(Dictionary<string, object> panelParams = null)
    {
        ShowPanel(panelParams);
        base.Open(panelParams);
    }

    public override void Resume()
    {
        // Coming back from a panel opened over the results shows them again; ShowPanel is not
        // run again, since it needs the mission parameters and grants the reward.
        gameObject.SetActive(true);
        base.Open(null);
    }

    public override void Pause()
    {
        HidePanel();
    }

    public override void Close()
    {
        HidePanel();
    }

    void HidePanel()
    {
        gameObject.SetActive(false);
        // Once the profile has no current missions left, navigation is turned off as the panel
        // hides.
        if (GameController.Instance.currentProfile.CurrentMissions.Count < 1) {
            GameEvents.Instance.DisableGPS();
        }
    }
    
    void ShowPanel(Dictionary<string, object> panelParams = null)
    {
        gameObject.SetActive(true);

        object misja_towarowa;
        // When the key is absent, TryGetValue sets the out value to null, and the cast then yields
        // a null mission.
        panelParams.TryGetValue("misjaTowarowa", out misja_towarowa);
        freightMission = (MissionSlot)misja_towarowa;

        object misja_pasazerska;
        panelParams.TryGetValue("misjaPasazerska", out misja_pasazerska);
        pasMission = (PasMission)misja_pasazerska;

        int timeVal = GameController.Instance.environmentConfiguration.timeOffset;

        MissionCompleteDetailsItem tmpItem = new MissionCompleteDetailsItem();
        Profile profile = GameController.Instance.currentProfile;
        totalCoins = 0;
        totalCoinsPositive = 0;
        totalCrystals = 0;
        totalExp = 0;
        items = new List<MissionCompleteDetailsItem>();
        currentDscr.Clear();
        currentAnimationIndex = 0;
        currentSliderValue = 0;
        profitSlider.value = 0;
        currentTotalCoins = 0;
        currentTotalExp = 0;
        levelBonusProfitValue = 0;
        levelBonusProfit.text = "0";
        currentTotalCrystals = 0;
        totalJobProfit.text = "0";
        totalJobCrystals.text = "0";
        // Level and experience are read before GrantReward raises them; AnimateLevel relies on
        // these old values.
        currentLevel = profile.GetPlayerLevel();
        startExp = profile.profileData.playerExperience;
        profileExp.value = profile.GetLevelFill();
        profileLevel.text = profile.GetPlayerLevel().ToString();
        currentPerks = 0;
        // The continue button stays non-interactive and greyed until Finish runs at the end of the
        // animation chain.
        var button = continueButton.GetComponentInChildren<Button>();
        if (button != null)
        {
            var text = button.GetComponentInChildren<UIText>();
            if (text != null)
            {
                text.color = inactiveButtonColor;
            }
            button.interactable = false;
        }

        if (levelUp != null)
        {
            levelUp.SetActive(false);
        }

        IMission mission;
        // Either branch fills the header texts, and both show the icon of the squad's first
        // locomotive.
        if (freightMission != null) {
            mission = freightMission;
            routeUI.text = freightMission.missionPoint.pointName + " - " + freightMission.destination.pointName;
            cargoUI.text = freightMission.product.productName + " " + ((int)freightMission.cargoMass).ToString() + " tonnes";
            distance.text = freightMission.GetFormattedTotalDistance();
            if (trainIcon != null)
            {
                trainIcon.sprite = SpritesAtlas.GetInstance().GetSprite("train_atlas", GameController.Instance.CurrentTrainSquad.onlyLocomotives[0].data.iconName);
            }
        }
        else
        {
            mission = pasMission;
            routeUI.text = pasMission.GetFormattedRouteName();
            cargoUI.text = "passenger service";
            distance.text = pasMission.GetFormattedTotalNissionDistance();
            if (trainIcon != null)
            {
                trainIcon.sprite = SpritesAtlas.GetInstance().GetSprite("train_atlas", GameController.Instance.CurrentTrainSquad.onlyLocomotives[0].data.iconName);
            }
        }

        int additionalRewards = 0;

        // Base profit line. Coins are the truncated profit and experience is 20% of it, e.g.
        // profit 1234.7 gives 1234 coins and 246 exp.
        tmpItem = new MissionCompleteDetailsItem ();
        tmpItem.name = "Mission profit";
        float profit = mission.GetProfit ();
        int tmpProfit = (int)profit;
        tmpItem.coins = tmpProfit;
        tmpItem.exp = (int)(profit * 0.2f);
        totalCoins += (int)(tmpItem.coins * tmpItem.multiplier);
        if (tmpItem.multiplier > 0) {
            totalCoinsPositive += tmpItem.coins;
        }
        totalCrystals += tmpItem.crystals;
        totalExp += tmpItem.exp;
        items.Add (tmpItem);
        MissionCompleteDetailsItem freightMissionItem = tmpItem;

        // Freight missions take the perk from their product, while passenger missions use the
        // passengersPerk field.
        PerkObject perk = freightMission != null ? freightMission.product.perk : passengersPerk;
        if (perk != null) {
            tmpItem = new MissionCompleteDetailsItem ();
            tmpItem.name = "perk bonus";
            // The bonus is the profit times the perk factor minus one. For example, profit 1000
            // with factor 1.15 gives 150 coins; a factor of 1 gives 0.
            additionalRewards = (int)(mission.GetProfit () * (PerksManager.Instance.GetPerkFactor (perk.dictionaryKeyName) - 1));
            tmpItem.coins = additionalRewards;
            tmpItem.multiplier = 1f;
            tmpItem.exp = 0;
            if (tmpItem.exp == maxExpValue)
                tmpItem.multiplier = 1f;
            totalCoins += (int)(tmpItem.coins * tmpItem.multiplier);
            if (tmpItem.multiplier > 0) {
                totalCoinsPositive += tmpItem.coins;
            }
            totalCrystals += tmpItem.crystals;
            totalExp += tmpItem.exp;
            // The line is shown only when the bonus is positive, but its coins were already added
            // to the totals above either way.
            if (additionalRewards > 0) items.Add (tmpItem);
        }

        if (pasMission != null) {
            tmpItem = new MissionCompleteDetailsItem ();
            tmpItem.name = "Comfort";
            // Comfort above 45 earns a share of profit and comfort below 45 costs one. For
            // example, comfort 70 on profit 1000 gives +250 coins and 50 exp, while comfort 30
            // gives -150 coins and 0 exp.
            additionalRewards = (int)pasMission.comfort - 45;
            tmpItem.coins = (int)(mission.GetProfit () * (additionalRewards / 100f));
            tmpItem.multiplier = 1f;
            tmpItem.exp = Mathf.Max(Mathf.RoundToInt(tmpItem.coins * 0.2f), 0);
            totalCoins += (int)(tmpItem.coins * tmpItem.multiplier);
            totalCoinsPositive += tmpItem.coins;
            totalCrystals += tmpItem.crystals;
            totalExp += tmpItem.exp;
            items.Add(tmpItem);
            // Passenger runs earn 3 crystals only when comfort stayed at the squad maximum and no
            // speeding was recorded.
            if (!CheckIfComfortDropped() && !CheckMandate()) {
                totalCrystals += 3;
            }
        }
        // Freight runs earn 3 crystals when they had no traffic fines.
        if (freightMission != null && !CheckMandate()) {
            totalCrystals += 3;
        }

        ApplyPenalties(mission);

        // Below level 2, totalExp is raised to GetNextLevelExp() + 1. For example, a threshold of
        // 100 with 30 earned adds 71, so the total becomes 101; the extra also goes on the profit
        // line so the summary shows it.
        if (profile != null && profile.GetPlayerLevel() < 2) {
            int additionalExp = profile.GetNextLevelExp() - totalExp + 1;
            totalExp += additionalExp;
            freightMissionItem.exp += additionalExp;
        }

        // ShowSummary only starts tweens. The level-up crystals added in GrantReward are still
        // counted, because AnimateCoinsAndCrystals reads totalCrystals later.
        ShowSummary();
        GrantReward();

        // An analytics failure is logged and swallowed, so the reward and animations already
        // started are not affected.
        try
        {
            string source = string.Empty;
            string destination = string.Empty;
            if (pasMission != null)
            {
                source = pasMission.GetFirstSationName();
                destination= pasMission.GetLastSationName();
            }
            if (freightMission != null)
            {
                source = freightMission.GetSourceStationName();
                destination = freightMission.GetDestinationStationName();
            }

            MGAnalytics.LogEvent("MissionCompleted",
            new KeyValuePair<string, object>("profit", mission.GetProfit()),
            new KeyValuePair<string, object>("penalty", mission.GetPenalty()),
            new KeyValuePair<string, object>("source", source), new KeyValuePair<string, object>("destination", destination)
            );
        }
        catch (System.Exception ex)
        {
            Debug.LogError(ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace, gameObject);
        }
    }

    void ApplyPenalties(IMission mission)
    {
    }

    void ShowCurrentItemAnimation()
    {
        // Lines with nothing to show skip straight to OnComplete with no delay.
        MissionCompleteDetailsItem item = items[currentAnimationIndex];
        Profile profile = GameController.Instance.currentProfile;
        if (item.coins == 0 && item.crystals == 0 && item.exp == 0)
        {
            OnComplete(true);
            return;
        }
        profitNameLabel.text = item.name;

        if (item.coins != 0)
        {
            profitCoins.gameObject.SetActive(true);
            profitCoinsIcon.SetActive(true);
            profitCoinsSpacing.SetActive(true);

            // The line's own counter counts up from 0; the sign shown comes from the multiplier,
            // not from the value.
            float valueTo = item.coins;
            tmpDscr = LeanTween.value(profitCoins.gameObject, 0, valueTo, animationTime)
                .setOnUpdate((float val) =>
                {
                    if (item.multiplier < 0)
                        profitCoins.text = "-" + ((int)val).ToString();
                    else
                        profitCoins.text = "+" + ((int)val).ToString();
                });
            currentDscr.Add(tmpDscr);
            tmpDscr.setUseEstimatedTime(true);
            // Moves the job total from the running value toward value plus coins times multiplier;
            // the running value is updated when the tween ends.
            currentDscr.Add(LeanTween.value(totalJobProfit.gameObject, currentTotalCoins, currentTotalCoins + item.coins * item.multiplier, animationTime).setOnUpdate((float val) =>
            {
                totalJobProfit.text = ((int)val).ToString();
            }).setEase(LeanTweenType.linear).setUseEstimatedTime(true).setOnComplete(() =>
            {
                currentTotalCoins += item.coins;
            }));
        }
        else
        {
            profitCoins.gameObject.SetActive(false);
            profitCoinsIcon.SetActive(false);
            profitCoinsSpacing.SetActive(false);
        }

        if (item.coins != 0)
        {
            // Each line fills its share of the slider. For example, 300 coins out of 400 total
            // moves it 0.75 further, and a negative multiplier moves it back and turns the fill
            // negativeColor.
            float slider = (float)item.coins / (float)totalCoinsPositive * item.multiplier;
            currentSliderValue += slider;
            tmpDscr = LeanTween.value(profitSlider.gameObject, profitSlider.value, currentSliderValue, animationTime)
                .setOnUpdate((float val) =>
                {
                    if (item.multiplier > 0)
                    {
                        profitSlider.fillRect.GetComponent<Image>().color = positiveColor;
                    }
                    else
                    {
                        profitSlider.fillRect.GetComponent<Image>().color = negativeColor;
                    }

                    profitSlider.value = val;
                });
            currentDscr.Add(tmpDscr);

            tmpDscr.setUseEstimatedTime(true);
        }

        if (item.crystals != 0)
        {
            profitCrystals.gameObject.SetActive(true);
            profitCrystalsIcon.SetActive(true);
            profitCrystalsSpacing.SetActive(true);

            float valueTo = item.crystals;
            tmpDscr = LeanTween.value(profitCrystals.gameObject, 0, valueTo, animationTime)
                .setOnUpdate((float val) =>
                {
                    if (item.multiplier < 0)
                        profitCrystals.text = "-" + ((int)val).ToString();
                    else
                        profitCrystals.text = "+" + ((int)val).ToString();
                });
            currentDscr.Add(tmpDscr);
            tmpDscr.setUseEstimatedTime(true);

            tmpDscr = LeanTween.value(totalJobCrystals.gameObject, currentTotalCrystals, currentTotalCrystals + item.crystals, animationTime)
                .setOnUpdate((float val) =>
                {
                    totalJobCrystals.text = ((int)val).ToString();
                }).setEase(LeanTweenType.linear).setUseEstimatedTime(true)
                .setOnComplete(() =>
                {
                    currentTotalCrystals += item.crystals;
                });
            currentDscr.Add(tmpDscr);
            tmpDscr.setUseEstimatedTime(true);
        }
        else
        {
            profitCrystals.gameObject.SetActive(false);
            profitCrystalsIcon.SetActive(false);
            profitCrystalsSpacing.SetActive(false);
        }

        // Experience only gets its start text here; OnComplete runs the actual count.
        if (item.exp != 0)
        {
            profitExp.gameObject.SetActive(true);
            profitExpLabel.SetActive(true);
            profitExpSpacing.SetActive(true);
            if (item.multiplier > 0)
            {
                profitExp.text = "0";
            }
            else
            {
                profitExp.text = maxExpValue.ToString();
            }
        }
        else
        {
            profitExp.gameObject.SetActive(false);
            profitExpLabel.SetActive(false);
            profitExpSpacing.SetActive(false);
        }

        // An empty timer lasting animationTime, so OnComplete fires once the line's counters have
        // finished.
        currentDscr.Add(LeanTween.value(gameObject, 0, 1, animationTime).setOnUpdate((float val) =>
        {

        }).setEase(LeanTweenType.linear).setUseEstimatedTime(true).setOnComplete(() => {

            AudioManager.PlayUISound(cash);
            OnComplete();
        }));
    }

    /// <summary>
    /// Finishes the current line by animating its experience, then after animationTime either moves
    /// to the next line or opens the summary.
    /// </summary>
    void OnComplete(bool skipDelay = false) {
        MissionCompleteDetailsItem item = items[currentAnimationIndex];
        Profile profile = GameController.Instance.currentProfile;

        // An empty line that is not the last is skipped immediately; an empty last line falls
        // through to the summary.
        if (item.coins == 0 && item.crystals == 0 && item.exp == 0 && items.Count - 1 > currentAnimationIndex) {
            currentAnimationIndex++;
            ShowCurrentItemAnimation();
            return;
        }

        if (item.exp != 0) {
            profitExp.gameObject.SetActive (true);
            profitExpLabel.SetActive (true);
            profitExpSpacing.SetActive (true);

            // Negative-multiplier lines count down from maxExpValue to their experience instead of
            // up from zero.
            int valueFrom = 0, valueTo = item.exp;
            if (item.multiplier < 0) {
                valueFrom = maxExpValue;
                valueTo = item.exp;
            }

            tmpDscr = LeanTween.value (profitExp.gameObject, valueFrom, valueTo, animationTime)
                .setOnUpdate((float val) =>
                {
                    profitExp.text = ((int)val).ToString ();
                });
            currentDscr.Add(tmpDscr);
            tmpDscr.setUseEstimatedTime (true);
        } else {
            profitExp.gameObject.SetActive (false);
            profitExpLabel.SetActive (false);
            profitExpSpacing.SetActive (false);
        }

        if (item.exp != 0) {
            // This tween writes the profile's stored experience directly on each update and shows
            // a level-up when the derived level changes.
            tmpDscr = LeanTween.value (profitSlider.gameObject, startExp, startExp + item.exp, animationTime).setOnUpdate ((float val) => {
                if (currentLevel != profile.GetPlayerLevel ()) {
                    currentLevel = profile.GetPlayerLevel ();
                    currentPerks++;
                    if (levelUp != null)
                    {
                        levelUp.SetActive (true);
                    }
                }
                profile.profileData.playerExperience = (int)val;
                profileExp.value = profile.GetLevelFill ();
                profileLevel.text = profile.GetPlayerLevel ().ToString ();
            });
            currentDscr.Add (tmpDscr);
            tmpDscr.setUseEstimatedTime (true);
        }

        // Every line except the last is followed by the next line, and the last one by
        // ShowSummary.
        if (items.Count - 1 > currentAnimationIndex) {
            tmpDscr = LeanTween.delayedCall (gameObject, animationTime, () => {
                currentAnimationIndex++;
                ShowCurrentItemAnimation();
            });
            currentDscr.Add (tmpDscr);
            tmpDscr.setUseEstimatedTime (true);
        } else {
            tmpDscr = LeanTween.delayedCall (gameObject, animationTime, () => {
                ShowSummary ();
            });
            currentDscr.Add (tmpDscr);
            tmpDscr.setUseEstimatedTime (true);
        }
    }

    /// <summary>
    /// Rows built by the latest ShowSummary, driven together by AnimateSummaryItems.
    /// </summary>
    List<SummaryItem> summaryItems;

    /// <summary>
    /// Swaps the per-line view for the summary and starts the chain AnimateSummary,
    /// AnimateLevelBonus, AnimateLevel, AnimateCoinsAndCrystals, Finish, each starting from the
    /// previous one's completion.
    /// </summary>
    void ShowSummary() {
        summaryItems = new List<SummaryItem>();
        profitInfoContainer.SetActive (false);
        summaryContainer.SetActive (true);
        if (perfectDrive != null)
        {
            perfectDrive.SetActive(false);
        }

        // Removes rows from earlier openings so the list is not duplicated.
        for (int i = summaryItemsContainer.childCount - 1; i >= 0; i--) {
            Object.Destroy(summaryItemsContainer.GetChild (i).gameObject);
        }

        int pos = 0;
        foreach (MissionCompleteDetailsItem detailsItem in items) {
            // Lines with no coins, crystals or experience get no row.
            if (detailsItem.coins == 0 && detailsItem.exp == 0 && detailsItem.crystals == 0) {
                continue;
            }

            RectTransform tmpItem = Object.Instantiate (summaryItem);

            tmpItem.SetParent (summaryItemsContainer);
            // Reset after reparenting so the row takes the container's scale and layout.
            tmpItem.GetComponent<RectTransform> ().localScale = Vector3.one;
            tmpItem.GetComponent<RectTransform> ().localPosition = Vector3.zero;
            SummaryItem summatyItem = tmpItem.GetComponent<SummaryItem> ();
            summatyItem.item = detailsItem;
            summatyItem.Build ();
            summaryItems.Add (summatyItem);
            pos++;
        }

        AnimateSummary ();
    }

    void AnimateSummary() {
        // Passes one shared 0 to 1 progress value to every row, then continues with the level
        // bonus.
        LTDescr tmpDscr = LeanTween.value(levelBonus.gameObject, 0f, 1f, animationLength).MGMissionCompleteSettings(animationDelay).setOnUpdate((float val) =>
        {
            AnimateSummaryItems(val);
        }).setOnComplete(AnimateLevelBonus);
        currentDscr.Add(tmpDscr);
    }

    void AnimateSummaryItems(float value) {
        foreach (SummaryItem summaryItem in summaryItems) {
            summaryItem.Animate (value);
        }
    }

    void AnimateLevelBonus() {
        LTDescr tmpDscr = LeanTween.value (levelBonus.gameObject, 0, 1, animationLength).MGMissionCompleteSettings(animationDelay).setOnUpdate ((float val) => {
            // Counts the experience bonus up from 0 to totalExp.
            levelBonusProfit.text = "+" + ((int)(totalExp * val)).ToString();
        }).setOnComplete(AnimateLevel);
        currentDscr.Add(tmpDscr);
    }

    void AnimateLevel() {
        Profile profile = GameController.Instance.currentProfile;
        // Uses the level overloads that take an experience value, since the profile already holds
        // the granted experience; each level crossed adds one to the "+N" perk count.
        tmpDscr = LeanTween.value (profitSlider.gameObject, startExp, startExp + totalExp, animationLength).setOnUpdate ((float val) => {
            if (currentLevel != profile.GetPlayerLevel ((int)val)) {
                currentLevel = profile.GetPlayerLevel ((int)val);
                currentPerks++;
				if (additionalPerksContainer != null) {
					additionalPerksContainer.SetActive (true);
					additionalPerks.text = "+" + currentPerks.ToString ();
				}
				if (levelUp != null)
                {
                    levelUp.SetActive(true);
                }
            }
            profileExp.value = profile.GetLevelFill ((int)val);
            profileLevel.text = profile.GetPlayerLevel ((int)val).ToString ();
        }).setOnComplete(AnimateCoinsAndCrystals).MGMissionCompleteSettings(animationDelay);
        currentDscr.Add (tmpDscr);
        tmpDscr.setUseEstimatedTime (true);
    }

    void AnimateCoinsAndCrystals() {
        // Perfect drive is shown only when no line reduced the coin total and the mission had no
        // comfort drop, speeding or fines.
        if (totalCoins == totalCoinsPositive) {
            if (!CheckIfComfortDropped() && !CheckMandate())
            {
                perfectDrive.SetActive(true);
            }
        }
        
        // Counts the job totals from zero to the final sums, including crystals added in
        // GrantReward.
        tmpDscr = LeanTween.value (levelBonus.gameObject, 0, 1, animationLength).MGMissionCompleteSettings(animationDelay).setOnUpdate((float val) => {
			totalJobProfit.text = ((int)(totalCoins * val)).ToString();
			totalJobCrystals.text = ((int)(totalCrystals * val)).ToString();
        }).setOnComplete(Finish);
        currentDscr.Add (tmpDscr);
    }

    /// <summary>
    /// Last step of the chain. It hides the perfect-drive badge, enables the continue button and
    /// shows the congratulations tutorial popup.
    /// </summary>
    public void Finish()
    {
        continueButton.SetActive (true);
        perfectDrive.SetActive (false);

        var button = continueButton.GetComponentInChildren<Button>();
        if (button != null)
        {
            var text = button.GetComponentInChildren<UIText>();
            if (text != null)
            {
                text.color = activeButtonColor;
            }
            button.interactable = true;
        }

        TutorialManager.ShowTutorialPopup("Congratulations");
    }

    /// <summary>
    /// Credits the summed totals to the profile. It runs once per ShowPanel, so reopening via
    /// Resume does not pay again.
    /// </summary>
    void GrantReward() {
        Profile profile = GameController.Instance.currentProfile;

        if (profile == null) {
            Debug.LogError ("Profile is null!");
        }

        // A level-up is detected by comparing levels before and after adding experience. It gives
        // one perk point and 10 crystals however many levels were crossed.
        int initialLevel = profile.GetPlayerLevel();
        profile.profileData.playerExperience += totalExp;
        if (profile.GetPlayerLevel () > initialLevel) {
            profile.profileData.perkPoints++;
            totalCrystals += 10;
        }

        // Coins and crystals both go through the payment system, which updates the profile fields
        // passed by reference.
        MGPaymentSystem.GetInstance().AddCoins(totalCoins, ref profile.profileData.coins);
        MGPaymentSystem.GetInstance().AddCoins(totalCrystals, ref profile.profileData.gems);

        // Saved straight away, so the reward is kept even if the animations are skipped or the
        // panel is closed.
        Profiles.GetInstance().SaveProfile(profile, Profiles.SaveType.AUTOSAVE);

        AudioManager.PlayUISound (cash);
    }

    #region IPointerDownHandler implementation
    /// <summary>
    /// Sets every recorded tween's duration to 0.1 seconds, so the current chain runs to its end
    /// almost at once and its completion callbacks still fire.
    /// </summary>
    public void OnPointerDown (PointerEventData eventData) {
        for (int i = 0; i < currentDscr.Count; i++) {
            if (currentDscr [i] != null) {
                currentDscr [i].setTime(0.1f);
            }
        }
    }
    /// <summary>
    /// True only for passenger runs that ended below the squad's maximum comfort.
    /// </summary>
    bool CheckIfComfortDropped() {
        return pasMission != null && pasMission.comfort < GameController.Instance.currentProfile.playerSquad.GetMaxPasSquadComfort();
    }


    /// <summary>
    /// Reports a rule breach: speeding on passenger runs, or any traffic fine on freight runs;
    /// false when neither mission is set.
    /// </summary>
    bool CheckMandate() {
        if (pasMission != null) {
            return pasMission.speedLimitExcedeed;
        } else if (freightMission != null) {
            return freightMission.trafficFines > 0;
        }
        return false;
    }

    /// <summary>
    /// Perk applied to passenger missions in place of a product perk; when it is null, no perk line
    /// is added.
    /// </summary>
    public PerkObject passengersPerk;

    #endregion

    /// <summary>
    /// One reward line. The multiplier's sign picks the "+" or "-" display and the slider colour,
    /// and coins times multiplier is what enters totalCoins.
    /// </summary>
    public class MissionCompleteDetailsItem {
        public string name;
        public int crystals, coins, exp;
        public float multiplier = 1;
    }
}
