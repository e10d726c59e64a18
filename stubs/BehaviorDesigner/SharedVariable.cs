// Stand-in for Behavior Designer's shared variables (BehaviorDesigner.Runtime: SharedVariable,
// SharedVariable<T>, SharedFloat, SharedInt, SharedBool, SharedVector3, SharedColor). A named
// variable belongs to a tree; every task field bound to that name holds the same instance.
using System;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    public abstract class SharedVariable
    {
        public string Name { get; set; }

        /// <summary>
        /// Here IsShared is true exactly when Name is not null or empty, unlike Behavior Designer,
        /// where IsShared is its own flag that is set separately from the name.
        /// </summary>
        public bool IsShared
        {
            get { return !string.IsNullOrEmpty(Name); }
        }

        public abstract object GetValue();

        public abstract void SetValue(object value);
    }

    public abstract class SharedVariable<T> : SharedVariable
    {
        protected T mValue;

        public T Value
        {
            get { return mValue; }
            set { mValue = value; }
        }

        public override object GetValue()
        {
            return mValue;
        }

        // Accepts the value itself or anything convertible to it (an int for a float variable).
        public override void SetValue(object value)
        {
            if (value == null)
            {
                mValue = default(T);
            }
            else if (value is T typed)
            {
                mValue = typed;
            }
            else
            {
                Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                mValue = (T)(type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type));
            }
        }

        public override string ToString()
        {
            return mValue == null ? "(null)" : mValue.ToString();
        }
    }

    [Serializable]
    public class SharedFloat : SharedVariable<float>
    {
        public static implicit operator SharedFloat(float value)
        {
            return new SharedFloat { Value = value };
        }
    }

    [Serializable]
    public class SharedInt : SharedVariable<int>
    {
        public static implicit operator SharedInt(int value)
        {
            return new SharedInt { Value = value };
        }
    }

    [Serializable]
    public class SharedBool : SharedVariable<bool>
    {
        public static implicit operator SharedBool(bool value)
        {
            return new SharedBool { Value = value };
        }
    }

    [Serializable]
    public class SharedVector3 : SharedVariable<Vector3>
    {
        public static implicit operator SharedVector3(Vector3 value)
        {
            return new SharedVector3 { Value = value };
        }
    }

    [Serializable]
    public class SharedColor : SharedVariable<Color>
    {
        public static implicit operator SharedColor(Color value)
        {
            return new SharedColor { Value = value };
        }
    }
}
