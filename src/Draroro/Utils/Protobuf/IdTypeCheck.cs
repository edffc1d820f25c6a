/*
 * Checks once per ID message type, in its static constructor, that the type has one singular
 * string or integer field, and keeps either that field's accessor and CLR type or an error
 * message. Callers get the accessor only for a matching key type.
 */
using System;
using System.Linq;

using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace Google.Draroro.Utils.Protobuf
{
	internal static class IdTypeCheck<TId>
		where TId : class, IMessage<TId>, new()
	{
		private static readonly string? _typeCheckErrorMessage;

		private static readonly IFieldAccessor? _idFieldAccessor;
		private static readonly Type? _idFieldType;

		static IdTypeCheck()
		{
			var message = new TId();
			var messageDescriptor = message.Descriptor;
			if (messageDescriptor.Fields.InFieldNumberOrder().Count != 1)
			{
				_typeCheckErrorMessage = "expecting one and only one field";
				return;
			}
			var fieldDescriptor = messageDescriptor.Fields.InFieldNumberOrder().Single();
			if (fieldDescriptor is null || fieldDescriptor.IsMap || fieldDescriptor.IsRepeated)
			{
				_typeCheckErrorMessage = $"field {fieldDescriptor?.Name} must be singular";
				return;
			}
			// Bool, bytes, floating-point, enum and message fields are rejected here.
			if (fieldDescriptor.FieldType is not (FieldType.String or FieldType.Int32 or FieldType.Fixed32 or FieldType.SFixed32 or FieldType.SInt32 or FieldType.Int64 or FieldType.Fixed64 or FieldType.SFixed64 or FieldType.SInt64))
			{
				_typeCheckErrorMessage = $"field {fieldDescriptor.Name} must be string, int, or long";
				return;
			}
			_idFieldAccessor = fieldDescriptor.Accessor;
			// Reading the field from a new message gives its CLR type, for example long for an
			// Int64 field, which is compared later.
			_idFieldType = _idFieldAccessor.GetValue(message)?.GetType();
		}

		internal static IFieldAccessor? GetIdFieldAccessorIfMatch<TWeakKey>()
		{
			var accessor = Check.NotNull(_idFieldAccessor, $"Invalid ID type {Namer.Name<TId>()}: {_typeCheckErrorMessage}");
			// This is an exact type match: an Int32 ID requested as long yields null, not a
			// widened accessor.
			return _idFieldType == typeof(TWeakKey) ? accessor : null;
		}
	}
}
