/*
 * Attaches a text key to enum members and reads it back by reflection. GetTextKey returns the key
 * on a value's enum field, returns an empty string for null, and throws ArgumentException for
 * anything else; the object overload forwards to the generic one.
 */
namespace Acoustics
{
  
  public class TextKeyAttribute : System.Attribute
  {
    public TextKeyAttribute(string textKey)
    {
      this.textKey = textKey;
    }
    
    public static string GetTextKey(object value)
    {
      return GetTextKey<object>(value);
    }
    public static string GetTextKey<T>(T value)
    {
      string text = string.Empty;
      if (value != null)
      {
        text = value.ToString();
      System.Type type = value.GetType();
      try
      {
        text =
          System.Enum.GetName(type, value);
        System.Reflection.FieldInfo field =
          type.GetField(text);
        object[] attributes =
          field.GetCustomAttributes(typeof(TextKeyAttribute), false);
        TextKeyAttribute attribute = null;
        if (attributes.Length > 0x00)
        {
          attribute = (TextKeyAttribute) attributes[0x00];
        }

        if (attribute != null)
        {
          text = attribute.textKey;
        }
        else
        {
          throw new System.ArgumentException("This should only be used on enums that have the TextKeyAttribute defined.");
        }
      }

      catch (System.ArgumentException)
      {
        // Every ArgumentException from the try, including the one for a missing attribute, is
        // replaced by this one.
        throw new System.ArgumentException("This should only be used with enums.");
      }
      }

      return text;
    }
    
    private readonly string textKey;
  }
}
