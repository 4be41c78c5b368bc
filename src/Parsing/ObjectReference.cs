/*
 * Refers to an object by one of a Guid, a string or an integer, with Kind telling which one is
 * set. Each constructor fills only its own value and kind. The default constructor leaves Kind as
 * Unknown with an empty Guid.
 */
namespace Elravo.Api.Parsing {
    #region Using Directives

    using System;
    using Elravo.Utils.StaticUtils;

    #endregion

    public class ObjectReference {
        public ReferenceKind Kind {
            get; set;
        }

        public Guid Id {
            get; set;
        }

        public string Value {
            get; set;
        }

        public int NumericValue {
            get; set;
        }

        public ObjectReference() {
            Id = Guid.Empty;
            Kind = ReferenceKind.Unknown;
        }

        public ObjectReference(Guid aGuid) {
            Id = aGuid;
            Kind = ReferenceKind.Guid;
        }

        public ObjectReference(string aValue, ReferenceKind aKind) {
            Value = aValue;
            Kind = aKind;
        }

        public ObjectReference(int aValue) {
            NumericValue = aValue;
            Kind = ReferenceKind.NumericValue;
        }
    }
}
