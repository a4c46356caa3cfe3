using System;
using System.Text;

namespace Melsano.Pki
{
	/// <summary>
	/// Represents a failed (or otherwise problematic) validation item.
	/// </summary>
	public class ValidationItem
	{
		/// <summary>
		/// Creates a new instance with the specified type.
		/// </summary>
		/// <param name="type">The type of this validation item.</param>
		public ValidationItem(ValidationItemTypes type)
			: this(type, null, null, null)
		{
		}

		/// <summary>
		/// Creates a new instance with the specified type and inner ValidationResults.
		/// </summary>
		/// <param name="type">The type of this validation item.</param>
		/// <param name="innerVR">ValidationResults associated with this object.</param>
		public ValidationItem(ValidationItemTypes type, ValidationResults innerVR)
			: this(type, innerVR, null, null)
		{
		}

		/// <summary>
		/// Creates a new instance with the specified type and detail.
		/// </summary>
		/// <param name="type">The type of this validation item.</param>
		/// <param name="detail">Related detail.</param>
		/// <param name="args">Arguments for string formatting to be done on the detailed and warning messages.</param>
		public ValidationItem(ValidationItemTypes type, string detail, params object[] args)
			: this(type, null, detail, args)
		{
		}

		/// <summary>
		/// Creates a new instance with the specified type, inner ValidationResults and details.
		/// </summary>
		/// <param name="type">The type of this validation item.</param>
		/// <param name="innerVR">ValidationResults associated with this object.</param>
		/// <param name="detail">Related details.</param>
		/// <param name="args">Arguments for string formatting to be done on the detailed and warning messages.</param>
		public ValidationItem(ValidationItemTypes type, ValidationResults innerVR, string detail, params object[] args)
		{
			// Detail is formatted through Language.GetString with args, so a null detail leaves
			// Detail null and args unused.
			setType(type);
			if (innerVR != null)
			{
				InnerValidationResults = innerVR;
			}
			if (detail != null)
			{
				setDetail(Language.GetString(detail, args));
			}
		}

		/// <summary>
		/// Gets the type of this validation item.
		/// </summary>
		public ValidationItemTypes Type
		{
			get
			{
				return type;
			}
		}

		private void setType(ValidationItemTypes value)
		{
			this.type = value;
		}
		private ValidationItemTypes type;

		/// <summary>
		/// Gets details associated with this validation item.
		/// </summary>
		public string Detail
		{
			get;
			private set;
		}

		private void setDetail(string value)
		{
			this.Detail = value;
		}

		/// <summary>
		/// Gets ValidationResults associated with this object.
		/// </summary>
		public ValidationResults InnerValidationResults
		{
			get;
			set;
		}

		/// <summary>
		/// Gets a user-friendly message describing this validation item.
		/// 
		/// The user-friendly message does not include additional details defined in the Detail property.  This message emcompasses
		/// the complete description of the validation item. 
		/// </summary>
		public string Message
		{
			get
			{
				// The message comes from the type alone, so two items of the same type share it.
				return Language.GetString<ValidationItemTypes>(this.Type);
			}
		}

		/// <summary>
		/// Gets a string representation of this validation item.
		/// </summary>
		/// <returns>A string representation of this validation item.</returns>
		public override string ToString()
		{
			return this.ToString(0);
		}

		/// <summary>
		/// Gets a string representation of this validation item, at a given indentation level.
		/// </summary>
		/// <param name="indent">Indentation level to use.</param>
		/// <returns>A string representation of this validation item.</returns>
		internal string ToString(int indent)
		{
			StringBuilder s = new StringBuilder();
			s.Append(this.Message);

			if (!string.IsNullOrEmpty(this.Detail))
			{
				// The detail appears in parentheses after the message, e.g. "Message (detail)".
				s.AppendFormat(" ({0})", this.Detail); // Used only when outputing a VR into a string
			}
			if (InnerValidationResults != null)
			{
				s.AppendLine();
				// Inner results are rendered one indentation level deeper, on a new line.
				s.Append(InnerValidationResults.ToString(indent + 1));
			}
			return s.ToString();
		}

	}
}
