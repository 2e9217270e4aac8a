/*
 * The maker's base-tools namespace, imported by the runner base; what the game uses from that
 * library stands in the global namespace.
 */
namespace FF
{
}
