// Stand-in for the AzureSky asset (AzureSkyController): keeps its timeline (hour of day) and curve outputs; draws no sky.
using UnityEngine;

public class AzureSkyController : MonoBehaviour
{
    public float Azure_Timeline;
    public float Azure_DayCycle; // minutes per in-game day; 0 keeps the timeline where it is set
    public float[] Azure_CurveOutputs = new float[0];

    void Update()
    {
        if (Azure_DayCycle <= 0f) return;
        Azure_Timeline += Time.deltaTime * 24f / (Azure_DayCycle * 60f);
        if (Azure_Timeline >= 24f) Azure_Timeline -= 24f;
    }

    public float AzureGetCurveOutput(int element, int profile)
    {
        return element < Azure_CurveOutputs.Length ? Azure_CurveOutputs[element] : 0f;
    }
}
