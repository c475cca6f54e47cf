/*
 * Stand-in for the "Tools\mousika\isgpuavail.dll" native library, written for this project
 * (the original cannot be had). IsGPUAvailable returns a 4-byte BOOL (the C# declaration has
 * no MarshalAs): nonzero when the machine has a CUDA device, i.e. /dev/nvidia0 exists.
 */
#include <unistd.h>

int IsGPUAvailable(void)
{
    return access("/dev/nvidia0", F_OK) == 0;
}
