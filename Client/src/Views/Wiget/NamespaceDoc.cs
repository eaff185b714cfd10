// Several windows import this namespace; none of its types is part of the program yet, so it is
// declared here for their using directives.
namespace Client.Views.Wiget
{
}
