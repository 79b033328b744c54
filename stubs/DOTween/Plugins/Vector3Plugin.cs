// Stand-in for DOTween (not the real library): moves a Vector3 value between its start and end, on all axes or one.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Plugins
{
    public class Vector3Plugin : ABSTweenPlugin<Vector3, Vector3, VectorOptions>
    {
        public override Vector3 ConvertToStartValue(Vector3 value)
        {
            return value;
        }

        /// <summary>
        /// Incremental loops are not applied here, unlike DOTween's plugin, which shifts the start
        /// value by the change times the completed loops.
        /// </summary>
        public override void EvaluateAndApply(VectorOptions options, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 startValue, Vector3 endValue, float easedPosition)
        {
            Vector3 v = getter();
            AxisConstraint axis = options.axisConstraint;
            if (axis == AxisConstraint.None || axis == AxisConstraint.X)
            {
                v.x = Lerp(options, startValue.x, endValue.x, easedPosition);
            }
            if (axis == AxisConstraint.None || axis == AxisConstraint.Y)
            {
                v.y = Lerp(options, startValue.y, endValue.y, easedPosition);
            }
            if (axis == AxisConstraint.None || axis == AxisConstraint.Z)
            {
                v.z = Lerp(options, startValue.z, endValue.z, easedPosition);
            }
            setter(v);
        }

        private static float Lerp(VectorOptions options, float from, float to, float t)
        {
            float value = from + (to - from) * t;
            return options.snapping ? (float)Math.Round(value) : value;
        }
    }
}
