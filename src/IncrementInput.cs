using DataSql;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IncrementInput : MonoBehaviour
{
    public Button Incr;
    public Button Decr;
    public TMP_InputField InputField;
    public float IncrValue = 1.0f;
    public bool LockButton;
    public float MaxValue;
    public float MinValue;
    private int mMaxChar;
    private void Start()
    {
        if (InputField == null) return;
        // The input field's character limit is cached once; a new value longer than it is dropped
        // rather than truncated. A limit of zero means none.
        mMaxChar = InputField.characterLimit > 0 ? InputField.characterLimit : int.MaxValue;
        Incr.onClick.AddListener(Increment);
        Decr.onClick.AddListener(Decrement);
        InputField.onValueChanged.AddListener(UpdateBtn);
    }

    public void Update()
    {
        if(InputField != null)
        {
            // Polled every frame so the buttons follow the field's interactable state, and with
            // LockButton the limits too.
            Interactable(InputField.interactable);
        }
    }

    public void Increment()
    {
        if (InputField == null) return;

        // If the text does not parse, the result is used as the base value, so a step starts from
        // that value.
        Convert.StringToFloat(InputField.text, out float result);
        result += IncrValue;
        // Rounds to one decimal to absorb float drift, e.g. 0.1 + 0.2 shows as 0.3.
        result = Utils.Round(result, 1);
        UpdateValue(result);
    }

    public void Decrement()
    {
        if (InputField == null) return;

        Convert.StringToFloat(InputField.text, out float result);
        result -= IncrValue;
        result = Utils.Round(result, 1);
        UpdateValue(result);
    }

    private void Interactable(bool value)
    {
        Convert.StringToFloat(InputField.text, out float result);
        Incr.interactable = value && !(LockButton && result >= MaxValue);
        Decr.interactable = value && !(LockButton && result <= MinValue);
    }

    private void UpdateValue(float newValue)
    {
        string numb = newValue.ToString(CultureInfo.InvariantCulture);

        // Both branches apply the same length check, so a minus sign counts toward the character
        // limit.
        if(newValue < 0) { 
            if (numb.Length <= mMaxChar)
            {
                InputField.text = numb;
            }
        }
        else if (numb.Length <= mMaxChar)
        {
            InputField.text = numb;
        }

        // With LockButton, the value is clamped to MinValue..MaxValue and written back, so a step
        // past a limit lands on the limit.
        if(LockButton)
            UpdateBtn(newValue);
    }

    private void UpdateBtn(string newValue)
    {
        // Text that does not parse yet (an empty field, a lone minus) is left as typed.
        if (Convert.StringToFloat(newValue, out float result) && LockButton)
            UpdateBtn(result);
    }

    private void UpdateBtn(float newValue)
    {
        // Clamping happens before the comparisons, so a value beyond MaxValue disables Incr
        // exactly as reaching it does.
        float typed = newValue;
        newValue = Mathf.Clamp(newValue, MinValue, MaxValue);

        if (newValue >= MaxValue)
        {
            Incr.interactable = false;
        }
        else
        {
            Incr.interactable = true;
        }

        if (newValue <= MinValue)
        {
            Decr.interactable = false;
        }
        else
        {
            Decr.interactable = true;
        }
        // Only a value past a limit is written back, so a value being typed ("1.") keeps its text;
        // the write raises onValueChanged again, whose pass sees a value within the limits.
        if (newValue != typed)
            InputField.text = newValue.ToString(CultureInfo.InvariantCulture);
    }
}
