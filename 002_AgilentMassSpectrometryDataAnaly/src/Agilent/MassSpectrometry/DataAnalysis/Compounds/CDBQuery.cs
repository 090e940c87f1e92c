using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace Agilent.MassSpectrometry.DataAnalysis.Compounds
{
    /// <summary>
    /// Conditions on the fields of a library spectrum; a spectrum is kept when it meets every one.
    /// </summary>
    public class CDBQuery
    {
        // the fields of a query result row; the column names are these names
        public enum CDBField { CompoundId, SpectrumId, ExactMass, CollisionEnergyValue, MSRecordType }

        public enum CDBCompare { Equal, NotEqual, GreatherOrEqual, LessOrEqual }

        class Condition
        {
            public CDBField Field;
            public CDBCompare Compare;
            public object Value;
        }

        List<Condition> _conditions = new List<Condition>();

        /// <summary>
        /// A null value stands for "no value": Equal keeps rows without the field, NotEqual rows with it.
        /// Any other value is converted to the field's type first, so the int 10 matches a double 10.0.
        /// </summary>
        public void AddCondition(CDBField field, CDBCompare compare, object value)
        {
            _conditions.Add(new Condition { Field = field, Compare = compare, Value = value });
        }

        /// <summary>
        /// Whether a result row meets every condition; a row without the field meets no
        /// condition that compares it with a value.
        /// </summary>
        internal bool Matches(DataRow row)
        {
            foreach (Condition c in _conditions)
            {
                object field = row[c.Field.ToString()];
                bool isNull = field == DBNull.Value;
                bool ok;
                if (c.Value == null)
                {
                    ok = c.Compare == CDBCompare.Equal ? isNull : c.Compare == CDBCompare.NotEqual && !isNull;
                }
                else if (isNull)
                {
                    ok = false;
                }
                else
                {
                    object value = Convert.ChangeType(c.Value, field.GetType(), CultureInfo.InvariantCulture);
                    int cmp = Comparer.DefaultInvariant.Compare(field, value);
                    switch (c.Compare)
                    {
                        case CDBCompare.Equal: ok = cmp == 0; break;
                        case CDBCompare.NotEqual: ok = cmp != 0; break;
                        case CDBCompare.GreatherOrEqual: ok = cmp >= 0; break;
                        default: ok = cmp <= 0; break;
                    }
                }
                if (!ok)
                    return false;
            }
            return true;
        }
    }
}
