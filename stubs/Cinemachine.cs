// Stand-in for Cinemachine: a path of straight segments between waypoints and a dolly cart that rides it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using N = System.Numerics;

namespace Cinemachine
{
    public abstract class CinemachinePathBase : MonoBehaviour
    {
        public enum PositionUnits { Distance }

        public abstract float PathLength { get; }
        public abstract bool Looped { get; }
        public abstract Vector3 EvaluatePositionAtUnit(float pos, PositionUnits units);
        public abstract Quaternion EvaluateOrientationAtUnit(float pos, PositionUnits units);

        /// <summary>A distance wraps round a looped path and is clamped to the ends of an open one.</summary>
        internal float Standardize(float distance) =>
            Looped ? (distance % PathLength + PathLength) % PathLength : Math.Clamp(distance, 0, PathLength);
    }

    public class CinemachineSmoothPath : CinemachinePathBase
    {
        /// <summary>In the path's own space.</summary>
        public Vector3[] m_Waypoints = { };
        public bool m_Looped;

        public override bool Looped => m_Looped;
        public override float PathLength => Segments.Sum(s => N.Vector3.Distance(s.from, s.to));

        IEnumerable<(N.Vector3 from, N.Vector3 to)> Segments =>
            m_Waypoints.Zip(m_Waypoints.Skip(1).Concat(m_Waypoints.Take(m_Looped ? 1 : 0)), (a, b) => ((N.Vector3)a, (N.Vector3)b));

        (N.Vector3 point, N.Vector3 direction) Evaluate(float distance)
        {
            distance = Standardize(distance);
            var result = (N.Vector3.Zero, N.Vector3.UnitZ);
            foreach (var (from, to) in Segments)
            {
                var length = N.Vector3.Distance(from, to);
                // Positions here lie on straight chords with a corner at each waypoint.
                // Cinemachine's smooth path follows a Bezier curve through the waypoints, so near
                // a corner the same distance gives a different point.
                result = (from + (to - from) * Math.Min(distance / length, 1), to - from);
                if ((distance -= length) <= 0)
                    break;
            }
            return result;
        }

        public override Vector3 EvaluatePositionAtUnit(float pos, PositionUnits units) =>
            N.Vector3.Transform(Evaluate(pos).point, transform.rotation.q) + (N.Vector3)transform.position;

        /// <summary>Faces along the segment, with no roll.</summary>
        public override Quaternion EvaluateOrientationAtUnit(float pos, PositionUnits units)
        {
            var d = Evaluate(pos).direction;
            var yaw = MathF.Atan2(d.X, d.Z);
            var pitch = MathF.Atan2(-d.Y, MathF.Sqrt(d.X * d.X + d.Z * d.Z));
            return new Quaternion { q = transform.rotation.q * N.Quaternion.CreateFromYawPitchRoll(yaw, pitch, 0) };
        }
    }

    public class CinemachineDollyCart : MonoBehaviour
    {
        public CinemachinePathBase m_Path;
        /// <summary>Distance along the path.</summary>
        public float m_Position;
        /// <summary>Units per second.</summary>
        public float m_Speed;

        void Update()
        {
            m_Position = m_Path.Standardize(m_Position + m_Speed * Engine.deltaTime);
            transform.SetPositionAndRotation(
                m_Path.EvaluatePositionAtUnit(m_Position, CinemachinePathBase.PositionUnits.Distance),
                m_Path.EvaluateOrientationAtUnit(m_Position, CinemachinePathBase.PositionUnits.Distance));
        }
    }
}
