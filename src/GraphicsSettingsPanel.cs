/*
 * Lets the player stage graphics changes (quality level, UI size, shader quality, dynamic shadows,
 * power consumption) without applying them at once. Start records the current quality and UI size
 * as the wanted values and wires each button to a handler that edits only the staged state and
 * refreshes its label. LateUpdate compares the staged state with the live settings every frame and
 * enables the apply button only while something differs. onApply then pushes each differing
 * setting to QualitySetter and restarts the game.
 */
using UnityEngine;

public class GraphicsSettingsPanel : SettingsPopupPanel
{
    public GraphicsApplyButton applyButton;
    
    public UILabel qualityLabel;
    public UISprite increaseQualityButton;
    public UISprite decreaseQualityButton;
    
    public UILabel uiSizeLabel;
    public UISprite increaseUiSizeButton;
    public UISprite decreaseUiSizeButton;
    
    public ShadowsButton dynamicShadowsButton;
    public PowerConsumptionButton powerConsumptionButton;
    public ShaderQualityButton shaderQualityButton;
    /// <summary>
    /// Index into QualitySetter.SettingsName, kept within 0..Length-1 by the click handlers.
    /// </summary>
    private int wantedQuality;
    /// <summary>
    /// Cached by LateUpdate; onApply reads it, so a click with nothing staged does nothing.
    /// </summary>
    private bool changed;
    private QualitySetter.DeviceScreenSize wantedUISize = QualitySetter.DeviceScreenSize.BIG;
    protected override void Start()
    {
        base.Start();

        if (applyButton)
        {
            UIEventListener.Get(applyButton.gameObject).onClick += this.onApply;
        }

        // Seeding from the live values makes Changed() false until the player edits something.
        wantedQuality          = QualitySettings.GetQualityLevel();
        wantedUISize   = QualitySetter.Instance.GetDeviceScreenSize();

        if (increaseQualityButton)
        {
            UIEventListener.Get(increaseQualityButton.cachedGameObject).onClick += (a) =>
            {
                wantedQuality++;
                // Clamp to the last index: with 6 names max is 5, and a click at 5 gives 6, which
                // is set back to 5.
                int max = QualitySetter.Instance.SettingsName.Length - 1;

                if (wantedQuality >= max)
                    wantedQuality = max;

                UpdateQualityLabel();
                // The shadows button's availability depends on the staged quality, so it is
                // rechecked after every quality change.
                UpdateShadows();
            };
        }

        if (decreaseQualityButton)
        {
            UIEventListener.Get(decreaseQualityButton.cachedGameObject).onClick += (a) =>
            {
                wantedQuality--;

                if (wantedQuality <= 0)
                    wantedQuality = 0;

                UpdateQualityLabel();
                UpdateShadows();
            };
        }

        if (increaseUiSizeButton)
        {
            UIEventListener.Get(increaseUiSizeButton.cachedGameObject).onClick += this.IncreaseUISize;
        }

        if (decreaseUiSizeButton)
        {
            UIEventListener.Get(decreaseUiSizeButton.cachedGameObject).onClick += this.DecreaseUISize;
        }
        if (shaderQualityButton)
        {
            UIEventListener.Get(shaderQualityButton.gameObject).onClick += OnShaderQualityButton;
        }

        if (powerConsumptionButton)
        {
                UIEventListener.Get(powerConsumptionButton.gameObject).onClick += (a) =>
                {
                    // Flips only the staged status; the live setting changes in onApply.
                    if (powerConsumptionButton)
                    {
                        powerConsumptionButton.status = !powerConsumptionButton.status;
                        powerConsumptionButton.UpdateLabel();
                    }
                };
        }



        // Draws all controls from the seeded values before the first frame.
        UpdateUi();
    }

    private void LateUpdate()
    {
        if (applyButton)
        {
            // Recomputed every frame, so the button also follows settings changed elsewhere.
            changed = Changed();
            applyButton.SetEnabled(changed);
        }
    }

    private void UpdateUi()
    {
        UpdateQualityLabel();
        UpdateUiSize();
        UpdateShaderQualityButton();
        UpdateShadows();
        UpdatePowerConsumptionButton();
    }

    private void onApply(GameObject a)
    {
        if (!changed)
            return;
        // Each setting is applied only when it differs from the live value.
        if (QualityLevelChanged())
        {
            QualitySetter.Instance.SetQuality(wantedQuality);
        }

        if (UiSizeChanged())
        {
            QualitySetter.Instance.SetUISize(wantedUISize);
        }
        if (ShaderQualityChanged())
        {
             // These three settings are toggled rather than set, so they may only be called when
             // the staged value differs from the live one, which the Changed checks guarantee.
             QualitySetter.Instance.ToggleShaderQuality();

        }             
        if (DynamicShadowsChanged())
        {
            QualitySetter.Instance.ToggleDynamicShadows();
        }

        if (PowerConsumptionChanged())
        {
            QualitySetter.Instance.TogglePowerConsumption();
        }

        // A restart follows whenever anything was staged, even if only the UI size changed.
        GameManager.Instance.Restart();
    }

    private void UpdateShadows()
    {
        if (dynamicShadowsButton)
            dynamicShadowsButton.CheckAvailability(wantedQuality);
    }

    private void UpdatePowerConsumptionButton()
    {
        if (this.powerConsumptionButton)
        {
            this.powerConsumptionButton.UpdateLabel();
        }
    }

    private void UpdateShaderQualityButton()
    {
        if (this.shaderQualityButton)
        {
            this.shaderQualityButton.UpdateLabel();
        }
    }
    
    public bool QualityLevelChanged()
    {
        return wantedQuality != QualitySettings.GetQualityLevel();
    }

    public bool UiSizeChanged()
    {
        return wantedUISize != QualitySetter.Instance.GetDeviceScreenSize();
    }

    public bool DynamicShadowsChanged()
    {
        if (!dynamicShadowsButton)
        {
            return false;
        }
        // The ShadowsButton, PowerConsumptionButton and ShaderQualityButton checks return false
        // when their button is missing, so a panel without that control never reports it as
        // changed.
        return dynamicShadowsButton.wantedDynamicShadowState != QualitySetter.Instance.DynamicShadows;
    }

    public bool PowerConsumptionChanged()
    {
        if (!powerConsumptionButton)
        {
            return false;
        }
        // The live power-consumption state is taken from whether the frame-rate target equals this
        // literal, not from QualitySetter.
        bool targetFrameRate = (Application.targetFrameRate == 0x1e);
        return powerConsumptionButton.status != targetFrameRate;
    }

    public bool ShaderQualityChanged()
    {
        if (!shaderQualityButton)
        {
            return false;
        }
        return shaderQualityButton.qualityLevel != QualitySetter.Instance.GetShaderQuality();
    }

    /// <summary>
    /// Returns at the first differing setting; the order has no effect on the result.
    /// </summary>
    public bool Changed()
    {
        if (QualityLevelChanged())
            return true;
        
        if (UiSizeChanged())
            return true;

         if (ShaderQualityChanged())
            return true;

        if (DynamicShadowsChanged())
            return true;

        if (PowerConsumptionChanged())
            return true;

        return false;
    }
    
    private void UpdateQualityLabel()
    {
        if (qualityLabel)
            qualityLabel.text = Language.Get("SETTINGS_QUALITY_" + QualitySetter.Instance.SettingsName[wantedQuality], "Text");

        if (increaseQualityButton)
            increaseQualityButton.color = wantedQuality >= QualitySetter.Instance.SettingsName.Length - 1 ? Color.gray : Color.white;

        if (decreaseQualityButton)
            decreaseQualityButton.color = wantedQuality <= 0 ? Color.gray : Color.white;
    }

    private void UpdateUiSize()
    {
        if (uiSizeLabel)
        {
            string screenSizeLanguageSuffix = "MEDIUM";
            if (wantedUISize == QualitySetter.DeviceScreenSize.BIG)
                screenSizeLanguageSuffix = "SMALL";
            else if (wantedUISize == QualitySetter.DeviceScreenSize.SMALL)
                screenSizeLanguageSuffix = "BIG";

            uiSizeLabel.text = Language.Get("SETTINGS_SCREENSIZE_" + screenSizeLanguageSuffix, "Text");
        }

        if (increaseUiSizeButton)
            increaseUiSizeButton.color = wantedUISize == QualitySetter.DeviceScreenSize.BIG ? Color.gray : Color.white;

        if (decreaseUiSizeButton)
            decreaseUiSizeButton.color = wantedUISize == QualitySetter.DeviceScreenSize.SMALL ? Color.gray : Color.white;
    }

    private void IncreaseUISize(GameObject a)
    {
        // The UI size enum is treated as the integers 0..2; from 1 a click gives 2, and from 2 it
        // gives 3, which is clamped back to 2.
        int maxUISizeIndex = 2;
        int wantedUI = (int)wantedUISize + 1;

        if (wantedUI >= maxUISizeIndex)
            wantedUI = maxUISizeIndex;

        wantedUISize = (QualitySetter.DeviceScreenSize)wantedUI;
        this.UpdateUiSize();
    }

    private void DecreaseUISize(GameObject a)
    {
        int minUISizeIndex = 0;
        // From 0 this gives -1, which is clamped back to 0.
        int wantedUI = (int)wantedUISize - 1;

        if (wantedUI <= minUISizeIndex)
            wantedUI = minUISizeIndex;

        wantedUISize = (QualitySetter.DeviceScreenSize)wantedUI;
        this.UpdateUiSize();
    }

    private void OnShaderQualityButton(GameObject a)
    {
        if (shaderQualityButton != null)
        {
            // Two-state toggle: any level other than lowest switches to lowest, and lowest
            // switches to highest.
            if (shaderQualityButton.qualityLevel == QualitySetter.ShaderLODLowest)
                shaderQualityButton.qualityLevel = QualitySetter.ShaderLODHighest;
            else
                shaderQualityButton.qualityLevel = QualitySetter.ShaderLODLowest;

            shaderQualityButton.UpdateLabel();
        }       
    }
}
