/*
 * Names the two languages; each selects a language resource dictionary.
 */
namespace Truck.Themes
{
    public enum Language
    {
        chinese,
        english
    }
}
