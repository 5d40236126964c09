// Stand-ins for the outside packages the scripts use, only the members they call: Unity UI (Button, Image,
// UnityEvent), AI Navigation (NavMeshAgent, with no navmesh), the Input System (Mouse), TextMeshPro,
// Microlight MicroBar, Cinemachine (impulse source), Kinematic Character Controller's example controller,
// and Visual Scripting's AddComponent extension. Written from the callers; none of the makers' code.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke()
        {
            foreach (UnityAction call in calls.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
        public bool interactable = true;
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
        public class ButtonClickedEvent : Events.UnityEvent { }
    }

    public class Image : Behaviour
    {
        public Color color = Color.white;
    }
}

namespace UnityEngine.AI
{
    // Идёт к цели по прямой со скоростью speed
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        Vector3? destination;

        /// <summary>
        /// Any target is stored and reported as reachable, while Unity's agent returns false when
        /// it is not placed on a navmesh.
        /// </summary>
        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return true;
        }

        void Update()
        {
            if (destination == null) return;
            Vector3 toTarget = destination.Value - transform.position;
            float step = speed * Time.deltaTime;
            transform.position = toTarget.magnitude <= step ? destination.Value : transform.position + toTarget.normalized * step;
        }
    }
}

namespace UnityEngine.InputSystem
{
    public class Mouse
    {
        /// <summary>
        /// This always gives a mouse, whereas the Input System's Mouse.current is null when no
        /// mouse is connected.
        /// </summary>
        public static Mouse current { get; } = new Mouse();
        public ButtonControl leftButton { get; } = new ButtonControl();
    }

    public class ButtonControl
    {
        public bool isPressed => Input.GetKey(KeyCode.Mouse0);
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TMP_Text : Behaviour
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder;
    }

    public class TextMeshProUGUI : TMP_Text { }
}

namespace Microlight.MicroBar
{
    using UnityEngine;

    public class MicroBar : Behaviour
    {
        public float CurrentValue { get; private set; }
        public float MaxValue { get; private set; }

        public void Initialize(float maxValue)
        {
            MaxValue = maxValue;
            CurrentValue = maxValue;
        }

        public void UpdateBar(float value) => CurrentValue = Mathf.Max(Mathf.Min(value, MaxValue), 0f);
        public void SetNewMaxHP(float maxValue, bool animate) => MaxValue = maxValue;
    }
}

namespace Unity.Cinemachine
{
    using UnityEngine;

    // Тряска камеры: хранит последний импульс
    public class CinemachineImpulseSource : Behaviour
    {
        public Vector3 LastImpulse { get; private set; }
        public void GenerateImpulseWithVelocity(Vector3 velocity) => LastImpulse = velocity;
    }
}

namespace KinematicCharacterController.Examples
{
    public class ExampleCharacterController : UnityEngine.Behaviour
    {
        public float MaxStableMoveSpeed = 10f;
    }
}

namespace Unity.VisualScripting
{
    using UnityEngine;

    public static class ComponentExtensions
    {
        public static T AddComponent<T>(this Component component) where T : Component => component.gameObject.AddComponent<T>();
    }
}
