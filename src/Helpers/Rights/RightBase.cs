/*
 * Gives each right family, where T is the family's abstract base class, a registry of numbered
 * singleton instances and equality by number. Every constructor run records the new instance
 * twice: in a map from (base type, number) to instance, read by GetInstance, and in a per-type
 * list, read by GetInstances. A later instance with the override flag may replace a plain one with
 * the same number, or remove it when also flagged to exclude. Any other repeat throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briraria.Delo.Platform.Storage.Helpers.Rights
{
    public abstract class RightBase<T> where T: RightBase<T>
    {
        /// <summary>
        /// Static fields of a generic class are separate for each closed type, so each T has its
        /// own pair of maps. The key's type is the direct base class of the constructed object.
        /// </summary>
        private static readonly Dictionary<(Type type, int right), T> _instancesByRight = new Dictionary<(Type type, int right), T>();
        private static readonly Dictionary<Type, List<T>> _instancesByType = new Dictionary<Type, List<T>>();

        private readonly int _right;
        private readonly bool _isOverride;

        /// <summary>
        /// Both conversions return the stored number; converting a null reference throws
        /// NullReferenceException.
        /// </summary>
        public static explicit operator int(RightBase<T> r)
        {
            return r._right;
        }

        public static explicit operator long(RightBase<T> r)
        {
            return r._right;
        }

        protected static T GetInstance(Type type, int right)
        {
            // An unknown number returns null rather than throwing.
            if (!_instancesByRight.TryGetValue((type, right), out var instance))
            {
                return default;
            }
            return instance;
        }

        public static IEnumerable<T> GetInstances()
        {
            // Throws KeyNotFoundException when no instance of the family has been constructed yet,
            // for example before Init.
            return _instancesByType[typeof(T)];
        }

        /// <summary>
        /// Null-safe and blind to the concrete type: two distinct instances with the same number
        /// are equal, and two nulls are equal.
        /// </summary>
        public static bool operator ==(RightBase<T> obj1, RightBase<T> obj2)
        {
            if ((object)obj1 == null && (object)obj2 == null)
            {
                return true;
            }
            else if ((object)obj1 == null || (object)obj2 == null)
            {
                return false;
            }
            return obj1._right == obj2._right;
        }

        public static bool operator !=(RightBase<T> obj1, RightBase<T> obj2)
        {
            if ((object)obj1 == null && (object)obj2 == null)
            {
                return false;
            }
            else if ((object)obj1 == null || (object)obj2 == null)
            {
                return true;
            }
            return !(obj1._right == obj2._right);
        }

        public override bool Equals(object obj)
        {
            return obj is RightBase<T> reg && reg._right == _right;
        }

        /// <summary>
        /// The number itself, which keeps hashing consistent with Equals comparing only the number.
        /// </summary>
        public override int GetHashCode()
        {
            return _right.GetHashCode();
        }

        /// <summary>
        /// Создаёт новый экземпляр объекта <see cref="RightBase{T}"/>.
        /// </summary>
        /// <param name="right">Значение права.</param>
        /// <param name="isOverride">Если <c>true</c>, возможно переопределение имеющегося значения.</param>
        /// <param name="isExclude">Если <c>true</c>, значение должно быть перекрыто.</param>
        protected RightBase(int right, bool isOverride = false, bool isExclude = false)
        {
            // Excluding is allowed only together with override.
            if (!isOverride & isExclude)
            {
                throw new InvalidOperationException($"Cannot exclude not overriden Right {GetType().BaseType.FullName} {right}");
            }

            _right = right;
            _isOverride = isOverride;

            // Example: new AbsoluteRightDelo(5) uses the key (AbsoluteRightBase, 5).
            if (!_instancesByRight.TryGetValue((GetType().BaseType, right), out var existingOtherReg))
            {
                _instancesByRight.Add((GetType().BaseType, right), (T)this);
            } else
            {
                // Only one override can stand over a plain entry. A plain instance over a plain
                // one throws, and any instance over an override throws.
                if (existingOtherReg._isOverride || !_isOverride)
                {
                    throw new InvalidOperationException($"Already registered {GetType().BaseType.FullName} {right}");
                }
                // An exclude drops the number from lookup; otherwise the new instance replaces the
                // old one.
                if (isExclude)
                {
                    _instancesByRight.Remove((GetType().BaseType, right));
                }
                else
                {
                    _instancesByRight[(GetType().BaseType, right)] = (T)this;
                }
            }
            
            if (!_instancesByType.TryGetValue(GetType().BaseType, out var typeRegs))
            {
                _instancesByType.Add(GetType().BaseType, new List<T> { (T)this });
            }
            else
            {
                // Keeps one entry per number in the list: the older instance is removed before the
                // new one is appended, and an exclude leaves the number out.
                var current = typeRegs.FirstOrDefault(p => p._right == _right);
                if (current != null)
                {
                    typeRegs.Remove(current);
                }
                if (!isExclude)
                {
                    typeRegs.Add((T)this);
                }
            }
        }
    }
}
