/*
 * Numeric entry with more and less buttons that keeps a value between a min and max. It shows the
 * total price as value times price per unit. Typed text updates the value on every change, but the
 * field text is rewritten only on focus loss or a button press.
 */
using UnityEngine;
using TMPro;

public class UINumberInput : MonoBehaviour {

    public TMP_InputField Input;
    public TextMeshProUGUI Price;
    public RectTransform NumberWindow;
    public GameObject PricePerUnitContainer;

    private int MinValue;
    private int MaxValue;
    private int CurrentValue;
    private int PricePerUnit;

    public int Value {
        get { return CurrentValue; }
    }

    public void Awake() {
        // The defaults allow the full int range with no price, so the price box stays hidden until
        // Init is given a positive unit price.
        Init(int.MinValue, int.MaxValue, 0, 0);
    }
    
    public void Init(int min, int max, int value, int pricePerUnit) {
        MinValue = min;
        MaxValue = max;
        CurrentValue = value;
        PricePerUnit = pricePerUnit;
        PricePerUnitContainer.SetActive(PricePerUnit > 0);
        refreshText();
    }

    public void OnValueChange() {
        if (int.TryParse(Input.text, out int i)) {
            CurrentValue = i;
        } else {
            // Text that does not parse, such as an empty field, counts as 0 before clamping.
            CurrentValue = 0;
        }
        checkBounds();
    }

    public void BtnOnMore() {
        CurrentValue++;
        checkBounds();
        refreshText();
    }

    public void BtnOnLess() {
        CurrentValue--;
        checkBounds();
        refreshText();
    }

    public void OnFocusLost() {
        checkBounds();
        refreshText();
    }

    private void checkBounds() {
        if (CurrentValue < MinValue) {
            CurrentValue = MinValue;
        }
        if (CurrentValue > MaxValue) {
            CurrentValue = MaxValue;
        }
    }

    private void refreshText() {
        Input.text = CurrentValue.ToString();
        Price.text = (CurrentValue * PricePerUnit).ToString();
    }
}
