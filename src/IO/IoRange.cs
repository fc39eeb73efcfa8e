/*
 * Wraps an IO range object created from a lower and an upper bound. The range type is loaded from
 * the IO assembly on first use, and the inner object is handed out through GetObject.
 */
using System;
using System.Reflection;

namespace Brimerel.Prometheus.IoWrapper.IO
{
    class IoRange : IwRange
    {
        private static Assembly m_asm = null;
        private static Type m_rangeType = null;

        internal static void LoadType(Assembly asm)
        {
            m_rangeType = AssemblyHelper.GetAssemblyType(asm, AssemblyHelper.IoName + ".Range");
            // Only the type is checked here, since no member handles are cached. A missing type
            // ends the load and leaves m_asm null, so the next construction retries.
            if (m_rangeType == null)
            {
                throw new ReflectionTypeLoadException(new Type[] { }, new Exception[] { }, "Error loading all properties of Range from " + asm.GetName());
            }
            m_rangeType.GetMethods();
        }
        internal static void LoadType()
        {
            if (m_asm == null)
            {
                Assembly t_asm = AssemblyHelper.IoAssembly;
                LoadType(t_asm);
                m_asm = t_asm;
            }
        }

        #region Constructors
        internal IoRange(double lowerBound, double upperBound)
        {
            LoadType();
            if (DebugMsg.Collecting) DebugMsg.Msg(string.Format("Creating IoRange({0}, {1})", lowerBound, upperBound));
            // The two-double signature selects the matching constructor. The bounds are passed in
            // lower, upper order and are not checked against each other.
            m_rangeObject = AssemblyHelper.CreateAssemblyTypeObject(m_rangeType, new Type[] { typeof(double), typeof(double) }, new object[] { lowerBound, upperBound });

        }   // IoRange()
        #endregion Constructors

        #region Data (Wrapper object for IO object Range)
        private object m_rangeObject = null;
        #endregion Data

        #region IwMemberAccess
        public object GetObject()
        {
            if (DebugMsg.Collecting) DebugMsg.Msg("IoRange FOUNDATION ACCESS");

            return m_rangeObject;
        }
        #endregion IwMemberAccess

    }   // class IoRange
}   // namespace Brimerel.Prometheus.IoWrapper.IO
