/*
 * Attaches a label to enum members and reads it back by reflection: GetLabel returns a value's
 * label, falling back to ToString, and an empty string for null.
 */
namespace Acoustics
{
  
  public class LabelAttribute : System.Attribute
  {
    public LabelAttribute(string label)
    {
      this.label = label;
    }
    
    public static string GetLabel(object value)
    {
      string text = string.Empty;
      if (value != null)
      {
        text = value.ToString();
      System.Type type = value.GetType();
      try
      {
        // A non-enum type makes GetName throw ArgumentException. An unnamed value makes GetField
        // throw ArgumentNullException, which derives from it. Both end in ToString.
        text = System.Enum.GetName(type, value);
        System.Reflection.FieldInfo field =
          type.GetField(text);
        object[] attributes =
          field.GetCustomAttributes(typeof(LabelAttribute), false);
        LabelAttribute attribute = null;
        if (attributes.Length > 0x00)
        {
          attribute = (LabelAttribute) attributes[0x00];
        }

        if (attribute != null)
        {
          text = attribute.label;
        }
      }

      catch (System.ArgumentException)
      {
        text = value.ToString();
      }
      }

      return text;
    }
    
    private readonly string label;
  }
}
