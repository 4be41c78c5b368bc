/*
 * Collects query result rows together with the columns that describe them. Each added row is
 * linked back to this set. A column is created the first time its name is requested and gets the
 * next position index.
 */
namespace Elravo.Api {
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using Elravo.Api.Parsing;
    using Elravo.Utils.Data;

    #endregion

    public class ResultSet {
        public List<ObjectProxy> Rows { get; private set; }
        internal ListDictionary<string, FieldDescriptor> Columns { get; private set; }

        internal ResultSet() {
            Columns = new ListDictionary<string, FieldDescriptor>();
            Rows = new List<ObjectProxy>();
        }

        internal void Clear() {
            Columns.Clear();
            Rows.Clear();
        }

        internal void AddRow(ObjectProxy aRow) {
            aRow.SetReadOnly(false); //row is new, not locked
            aRow.ResultSet = this;
            Rows.Add(aRow);
        }

        internal FieldDescriptor GetOrCreateColumn(string aColumnName) {
            FieldDescriptor column;

            if (Columns.TryGetValue(aColumnName, out column))
                return column;

            column = ModelTypeRegistry.CreateFieldDescriptor(aColumnName);
            // Index is the count before insertion, so the first column gets 0 and the second gets
            // 1, and indexes follow creation order.
            column.Index = Columns.Count;
            Columns.Add(aColumnName, column);

            return column;
        }
    }
}
