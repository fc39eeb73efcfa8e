/*
 * Wraps one instance of an MsReaction type that is loaded at run time, and exposes its properties
 * through IwMsReaction using cached reflection handles. The static LoadType pair resolves the
 * type, its parameterless constructor and ten properties once. It stores them in static fields
 * shared by every instance, and throws ReflectionTypeLoadException if any handle is missing or the
 * type does not implement CcMsStage.Type_IReaction. Each wrapper creates its own reflected object
 * in the constructor, and every getter and setter forwards to that object. While
 * DebugMsg.Collecting is true, each access also logs the value it read or wrote.
 */
#region Using Directives

using System;
using System.Reflection;

#endregion

namespace Brimerel.Prometheus.IoWrapper.CommonCore
{
    internal class CcMsReaction : IwMsReaction
    {
        #region Fields

        /// <summary>
        /// Serves as the "already loaded" marker. It is assigned only after the three-argument
        /// LoadType returns without throwing, so a failed load leaves it null and the next
        /// constructor call tries the whole load again.
        /// </summary>
        private static Assembly m_asm;
        private static Type m_reactionType;
        /// <summary>
        /// Parameterless constructor handle that the instance constructor invokes. LoadType
        /// guarantees it is non-null.
        /// </summary>
        private static ConstructorInfo m_ctor;
        private static PropertyInfo m_activationType;
        private static PropertyInfo m_collisionEnergy;
        private static PropertyInfo m_collisionEnergyValid;
        private static PropertyInfo m_firstPrecursorMass;
        private static PropertyInfo m_isolationWidth;
        private static PropertyInfo m_isolationWidthOffset;
        private static PropertyInfo m_lastPrecursorMass;
        private static PropertyInfo m_multipleActivation;
        private static PropertyInfo m_precursorMass;
        private static PropertyInfo m_precursorRangeIsValid;
        /// <summary>
        /// The reflected MsReaction object this wrapper owns. It is created in the constructor, and
        /// every property below reads and writes it through the static handles.
        /// </summary>
        private object m_msReaction;

        #endregion

        #region Properties

        public ActivationType ActivationType
        {
            get
            {
                // The reflected property returns a boxed value of the loaded assembly's own
                // ActivationType enum. It is unboxed as int and then cast to the local enum, so
                // the two enums are matched by number, not by name. The unbox succeeds only if the
                // reflected enum's underlying type is int; otherwise it throws
                // InvalidCastException.
                var result = (ActivationType)(int)m_activationType.GetValue(m_msReaction, null);
                // The format string is built only while collection is on, so ordinary reads pay
                // nothing beyond the reflection call.
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcMsReaction.ActivationType -> {0}", result));
                }

                return result;
            }

            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcMsReaction.ActivationType = {0}", value));
                }

                // The local enum is handed over as its int value, so the reflected property
                // receives the same number, not the same name.
                m_activationType.SetValue(m_msReaction, (int)value, null);
            }
        }

        public double CollisionEnergy
        {
            get
            {
                // A direct unbox to double matches the handle, because LoadType looked the
                // property up with typeof(double).
                var result = (double)m_collisionEnergy.GetValue(m_msReaction, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcMsReaction.CollisionEnergy -> {0}", result));
                }

                return result;
            }

            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcMsReaction.CollisionEnergy = {0}", value));
                }

                m_collisionEnergy.SetValue(m_msReaction, value, null);
            }
        }

        public bool CollisionEnergyValid
        {
            get
            {
                // LoadType looked this property up with typeof(bool), so the direct unbox cannot
                // meet a different boxed type.
                var result = (bool)m_collisionEnergyValid.GetValue(m_msReaction, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcMsReaction.CollisionEnergyValid -> {0}", result));
                }

                return result;
            }

            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcMsReaction.CollisionEnergyValid = {0}", value));
                }

                m_collisionEnergyValid.SetValue(m_msReaction, value, null);
            }
        }

        public double FirstPrecursorMass
        {
            get
            {
                var result = (double)m_firstPrecursorMass.GetValue(m_msReaction, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcMsReaction.FirstPrecursorMass -> {0}", result));
                }

                return result;
            }

            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcMsReaction.FirstPrecursorMass = {0}", value));
                }

                m_firstPrecursorMass.SetValue(m_msReaction, value, null);
            }
        }

        public double IsolationWidth
        {
            get
            {
                var result = (double)m_isolationWidth.GetValue(m_msReaction, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcMsReaction.IsolationWidth -> {0}", result));
                }

                return result;
            }

            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcMsReaction.IsolationWidth = {0}", value));
                }

                m_isolationWidth.SetValue(m_msReaction, value, null);
            }
        }

        public double IsolationWidthOffset
        {
            get
            {
                var result = (double)m_isolationWidthOffset.GetValue(m_msReaction, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcMsReaction.IsolationWidthOffset -> {0}", result));
                }

                return result;
            }

            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcMsReaction.IsolationWidthOffset = {0}", value));
                }

                m_isolationWidthOffset.SetValue(m_msReaction, value, null);
            }
        }

        public double LastPrecursorMass
        {
            get
            {
                var result = (double)m_lastPrecursorMass.GetValue(m_msReaction, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcMsReaction.LastPrecursorMass -> {0}", result));
                }

                return result;
            }

            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcMsReaction.LastPrecursorMass = {0}", value));
                }

                m_lastPrecursorMass.SetValue(m_msReaction, value, null);
            }
        }

        public bool MultipleActivation
        {
            get
            {
                var result = (bool)m_multipleActivation.GetValue(m_msReaction, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcMsReaction.MultipleActivation -> {0}", result));
                }

                return result;
            }

            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcMsReaction.MultipleActivation = {0}", value));
                }

                m_multipleActivation.SetValue(m_msReaction, value, null);
            }
        }

        public double PrecursorMass
        {
            get
            {
                var result = (double)m_precursorMass.GetValue(m_msReaction, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcMsReaction.PrecursorMass -> {0}", result));
                }

                return result;
            }

            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcMsReaction.PrecursorMass = {0}", value));
                }

                m_precursorMass.SetValue(m_msReaction, value, null);
            }
        }

        public bool PrecursorRangeIsValid
        {
            get
            {
                var result = (bool)m_precursorRangeIsValid.GetValue(m_msReaction, null);
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcMsReaction.PrecursorRangeIsValid -> {0}", result));
                }

                return result;
            }

            set
            {
                if (DebugMsg.Collecting)
                {
                    DebugMsg.Msg(string.Format("CcMsReaction.PrecursorRangeIsValid = {0}", value));
                }

                m_precursorRangeIsValid.SetValue(m_msReaction, value, null);
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Returns the live reflected object. Changes a caller makes to it are seen by this
        /// wrapper's getters, because both use the same reference.
        /// </summary>
        public object GetObject()
        {
            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("CcMsReaction content ACCESS");
            }

            return m_msReaction;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Resolves every reflection handle from the data assembly. The writer and reader
        /// assemblies are only passed on to CcMsStage.LoadType.
        /// </summary>
        internal static void LoadType(Assembly data, Assembly writer, Assembly reader)
        {
            // Runs first so that CcMsStage.Type_IReaction is available for the interface check at
            // the end of this method.
            CcMsStage.LoadType(data, writer, reader);

            m_reactionType = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".Business.MsReaction");

            // The enum type from the same assembly is needed to match the ActivationType property
            // by its return type.
            Type typeActivationType = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".FilterEnums.ActivationType");

            m_reactionType.GetMethods();
            m_reactionType.GetProperties();

            // An empty type array selects the public parameterless constructor. GetConstructor
            // returns null if there is none, and the null check below catches that.
            m_ctor = m_reactionType.GetConstructor(new Type[0]);

            // GetProperty with a return type yields null when either the name or the type differs.
            // A property whose type has changed is therefore treated the same as a missing one.
            m_activationType = m_reactionType.GetProperty("ActivationType", typeActivationType);
            m_collisionEnergy = m_reactionType.GetProperty("CollisionEnergy", typeof(double));
            m_collisionEnergyValid = m_reactionType.GetProperty("CollisionEnergyValid", typeof(bool));
            m_firstPrecursorMass = m_reactionType.GetProperty("FirstPrecursorMass", typeof(double));
            m_isolationWidth = m_reactionType.GetProperty("IsolationWidth", typeof(double));
            m_isolationWidthOffset = m_reactionType.GetProperty("IsolationWidthOffset", typeof(double));
            m_lastPrecursorMass = m_reactionType.GetProperty("LastPrecursorMass", typeof(double));
            m_multipleActivation = m_reactionType.GetProperty("MultipleActivation", typeof(bool));
            m_precursorMass = m_reactionType.GetProperty("PrecursorMass", typeof(double));
            m_precursorRangeIsValid = m_reactionType.GetProperty("PrecursorRangeIsValid", typeof(bool));

            // All eleven handles are checked together. The message names the assembly but not
            // which member failed to resolve.
            if (m_ctor == null || m_activationType == null || m_collisionEnergy == null || m_collisionEnergyValid == null || m_firstPrecursorMass == null || m_isolationWidth == null || m_isolationWidthOffset == null || m_lastPrecursorMass == null || m_multipleActivation == null || m_precursorMass == null || m_precursorRangeIsValid == null)
            {
                throw new ReflectionTypeLoadException(new Type[0], new Exception[0], "Error loading all properties of MsReaction from " + data.GetName());
            }

            // Checks that MsReaction implements CcMsStage.Type_IReaction. Without this check, a
            // wrapped object could later be passed where that interface is expected and fail there
            // instead.
            if (!CcMsStage.Type_IReaction.IsAssignableFrom(m_reactionType))
            {
                throw new ReflectionTypeLoadException(new Type[0], new Exception[0], m_reactionType.FullName + " doesn't implement " + CcMsStage.Type_IReaction.FullName);
            }
        }

        /// <summary>
        /// Lazy entry point used by the constructor. It loads from the data, writer and reader
        /// assemblies that AssemblyHelper supplies, and records the data assembly only on success.
        /// </summary>
        internal static void LoadType()
        {
            if (m_asm == null)
            {
                Assembly asm = AssemblyHelper.NwDataAssembly;
                LoadType(asm, AssemblyHelper.NwWriterAssembly, AssemblyHelper.NwReaderAssembly);
                m_asm = asm;
            }
        }

        /// <summary>
        /// LoadType runs before anything else, so a load failure surfaces as an exception from this
        /// constructor and no wrapper is created.
        /// </summary>
        internal CcMsReaction()
        {
            LoadType();

            if (DebugMsg.Collecting)
            {
                DebugMsg.Msg("Creating CcMsReaction()");
            }

            // Passing null supplies no arguments to the parameterless constructor. The new object
            // is owned by this wrapper from here on.
            this.m_msReaction = m_ctor.Invoke(null);
        }

        #endregion
    }
}
