/*
 * Stand-in for Cinemachine 2.x (Cinemachine): the virtual cameras' settings as the game sets them.
 * There is no brain and no renderer, so the main camera stays where the scene puts it.
 */
using UnityEngine;

namespace Cinemachine
{
    public struct AxisState
    {
        public float m_MaxSpeed;
    }

    public class CinemachineFreeLook : Behaviour
    {
        public struct Orbit
        {
            public float m_Radius;
        }

        public int Priority = 10;
        public Transform Follow;
        public Transform LookAt;
        public AxisState m_XAxis;
        public AxisState m_YAxis;
        public Orbit[] m_Orbits = new Orbit[3];
    }

    public class CinemachineVirtualCamera : Behaviour
    {
        public int Priority = 10;
        public Transform Follow;
        public Transform LookAt;
    }
}
