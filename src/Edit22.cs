namespace TelnoRia
{
}
