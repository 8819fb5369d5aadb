// Stands in for SimpleJSON: the game only has `using SimpleJSON;`, so only the namespace is needed.
namespace SimpleJSON
{
}
