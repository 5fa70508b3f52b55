/*
 * Declares rendering controls: eye image capture, chromatic aberration and monocular toggles, and
 * render statistics.
 */
using UnityEngine;
using System;

namespace GALBENIX
{
    public interface IRenderHandle
    {
        int CaptureEyeImage(String filePath);
        void EnableChromaticAberration(bool enable);
        int GetRenderStatics(ref RenderStatistics renderStatics);
        void EnableMonocularDisplay(bool enable);
    }
}
