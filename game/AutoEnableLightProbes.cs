/*
 * On each enable, every child renderer, inactive ones included, uses light probes only if the
 * lightmap settings hold some.
 */
using UnityEngine;

public class AutoEnableLightProbes : MonoBehaviour
{
    void OnEnable()
    {
        bool shouldUseLightProbes = LightmapSettings.lightProbes != null;

        Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].useLightProbes = shouldUseLightProbes;
        }
    }
}
