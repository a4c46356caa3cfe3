/*
 * Wraps one validation check converted from a ValidationItemModel, copying type, message and
 * detail and recursively converting nested results into a ValidationResults. Its text is the
 * message, then the detail in parentheses when non-empty, then on a new line the nested results
 * rendered one indentation level deeper.
 */
using System;
using System.Text;

namespace Melsano.WebPki.MobileSdk.Models
{
	public class ValidationItem
	{
		public ValidationItemTypes Type { get; }
		public string Detail { get; }

		public ValidationResults InnerValidationResults { get; set; }
		public string Message { get; private set; }

		internal ValidationItem(ValidationItemModel model)
		{
			Type = model.Type;
			Detail = model.Detail;
			Message = model.Message;

			if (model.InnerValidationResults != null)
			{
				InnerValidationResults = new ValidationResults(model.InnerValidationResults);
			}
		}

		public override string ToString()
		{
			return ToString(0);
		}

		internal string ToString(int identationLevel)
		{
			var output = new StringBuilder();

			output.Append(Message);

			if (!string.IsNullOrEmpty(Detail))
			{
				output.AppendFormat(" ({0})", Detail);
			}

			if (InnerValidationResults != null)
			{
				output.AppendLine();
				output.Append(InnerValidationResults.ToString(identationLevel + 1));
			}

			return output.ToString();
		}
	}
}
