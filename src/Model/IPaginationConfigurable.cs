/*
 * An interface exposing two read-write boolean pagination flags, KeepTogether and KeepWithNext, on
 * implementing objects.
 */
namespace Ellerel.Designer.App.Model;

public interface IPaginationConfigurable
{
    bool KeepTogether { get; set; }
    bool KeepWithNext { get; set; }
}
