// Replacement for the BG Curve spline library: a curve of points joined by cubic Béziers, and its
// math by distance along the curve.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BansheeGz.BGSpline.Curve
{
    public class BGCurve : Component
    {
        public List<BGCurvePoint> Points = new List<BGCurvePoint>();
        public int PointsCount => Points.Count;

        /// <summary>Stand-in only: adds a point at a local position, or at a transform when given.</summary>
        public BGCurvePoint AddPoint(Vector3 positionLocal, Transform pointTransform = null)
        {
            var point = new BGCurvePoint { curve = this, PointTransform = pointTransform };
            if (pointTransform == null) point.PositionLocal = positionLocal;
            Points.Add(point);
            return point;
        }
    }

    public class BGCurvePoint
    {
        internal BGCurve curve;
        Vector3 positionLocal;
        public Transform PointTransform;

        public Vector3 PositionLocal
        {
            get => PointTransform != null ? curve.transform.InverseTransformPoint(PointTransform.position) : positionLocal;
            set { if (PointTransform != null) PointTransform.position = curve.transform.TransformPoint(value); else positionLocal = value; }
        }

        public Vector3 PositionWorld
        {
            get => curve.transform.TransformPoint(PositionLocal);
            set => PositionLocal = curve.transform.InverseTransformPoint(value);
        }

        /// <summary>The direction the curve passes the point along, or the given chord without a transform.</summary>
        internal Vector3 Direction(Vector3 chord) => PointTransform != null ? PointTransform.forward : chord.normalized;
    }

    public class BGCurveBaseMath
    {
        public enum Fields { PositionAndTangent }
        public enum Field { Position, Tangent }

        public class Config
        {
            /// <summary>
            /// The fields argument is ignored here, and positions and tangents are always computed,
            /// whereas in BG Curve the config chooses which fields are calculated.
            /// </summary>
            public Config(Fields fields) { }
        }

        const int Steps = 64;
        readonly List<Vector3[]> sections = new List<Vector3[]>();
        readonly List<float> distances = new List<float> { 0 };

        /// <summary>Samples the curve as it is now into a table of lengths.</summary>
        public BGCurveBaseMath(BGCurve curve, Config config)
        {
            for (int i = 0; i + 1 < curve.PointsCount; i++)
            {
                Vector3 start = curve.Points[i].PositionWorld, end = curve.Points[i + 1].PositionWorld, chord = end - start;
                float third = chord.magnitude / 3;
                // Points here have no control handles. The inner Bézier controls sit a third of
                // the chord from each end, along the point transform's forward or else the chord,
                // whereas BG Curve points carry their own control positions.
                sections.Add(new[] { start, start + curve.Points[i].Direction(chord) * third, end - curve.Points[i + 1].Direction(chord) * third, end });
                Vector3 last = start;
                for (int k = 1; k <= Steps; k++)
                {
                    Vector3 p = Bezier(sections[i], (float)k / Steps, false);
                    distances.Add(distances[distances.Count - 1] + (p - last).magnitude);
                    last = p;
                }
            }
        }

        public float GetDistance(int pointIndex) => pointIndex < 0 ? distances[distances.Count - 1] : distances[pointIndex * Steps];

        public Vector3 CalcPositionByDistance(float distance) => CalcByDistance(Field.Position, distance);
        public Vector3 CalcTangentByDistance(float distance) => CalcByDistance(Field.Tangent, distance);

        public Vector3 CalcByDistance(Field field, float distance)
        {
            distance = Math.Clamp(distance, 0, GetDistance(-1));
            int k = 1;
            while (k < distances.Count - 1 && distances[k] < distance) k++;
            float span = distances[k] - distances[k - 1];
            float t = (k - 1 + (span > 0 ? (distance - distances[k - 1]) / span : 0)) / Steps;
            int section = Math.Min((int)t, sections.Count - 1);
            Vector3 v = Bezier(sections[section], t - section, field == Field.Tangent);
            return field == Field.Tangent ? v.normalized : v;
        }

        static Vector3 Bezier(Vector3[] c, float t, bool tangent)
        {
            float u = 1 - t;
            if (tangent) return 3 * u * u * (c[1] - c[0]) + 6 * u * t * (c[2] - c[1]) + 3 * t * t * (c[3] - c[2]);
            return u * u * u * c[0] + 3 * u * u * t * c[1] + 3 * u * t * t * c[2] + t * t * t * c[3];
        }
    }
}
