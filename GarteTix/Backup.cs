/*
 * Empty class marked to serialize under an XML root element named ROOT.
 */
namespace GarteTix
{
    [System.Xml.Serialization.XmlRoot("ROOT")]
    public class Backup
    {

    }

}
