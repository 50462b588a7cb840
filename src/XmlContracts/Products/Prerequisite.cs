/*
 * A package that products of the bundle need installed first.
 */
namespace Installer.Core.XmlContracts.Products
{
    public class Prerequisite : ProductBase
    {
    }
}
