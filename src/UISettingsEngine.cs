/*
 * Binds a slider to one static engine limit chosen by ValueType: the target frame rate, or the
 * maximum chunk saves, generations or destroys. Slider values are truncated to int when stored,
 * while the label shows them rounded.
 */
using UnityEngine;
using UnityEngine.UI;
using Uniblocks;
using TMPro;

public class UISettingsEngine : MonoBehaviour {

    public enum EngineValues { TargetFPS, ChunkSaves, ChunkGenerations, ChunkDestroys }

    public EngineValues ValueType;
    public Slider TargetSlider;
    public TextMeshProUGUI TargetValueText;

    private void Start() {
        float f = 0;
        if (ValueType == EngineValues.TargetFPS) {
            f = ChunkManagerMP.TargetFPS;
        } else if (ValueType == EngineValues.ChunkSaves) {
            f = Uniblocks.Engine.MaxChunkSaves;
        } else if (ValueType == EngineValues.ChunkGenerations) {
            f = Uniblocks.Engine.MaxChunkGenerations;
        } else if (ValueType == EngineValues.ChunkDestroys) {
            f = Uniblocks.Engine.MaxChunkDestroys;
        }

        refreshText(f);
        // Set before adding the listener so the initial value is not written back.
        TargetSlider.value = f;
        TargetSlider.onValueChanged.AddListener(ValueChanged);
    }

    private void ValueChanged(float value) {
        if (ValueType == EngineValues.TargetFPS) {
            // The cast truncates, so 59.7 stores 59 while the label shows 60.
            ChunkManagerMP.TargetFPS = (int)value;
        } else if (ValueType == EngineValues.ChunkSaves) {
            Uniblocks.Engine.MaxChunkSaves = (int)value;
        } else if (ValueType == EngineValues.ChunkGenerations) {
            Uniblocks.Engine.MaxChunkGenerations = (int)value;
        } else if (ValueType == EngineValues.ChunkDestroys) {
            Uniblocks.Engine.MaxChunkDestroys = (int)value;
        }
        refreshText(value);
    }

    private void refreshText(float value) {
        TargetValueText.text = Mathf.Round(value).ToString();
    }

}
