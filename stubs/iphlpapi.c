/*
 * Stand-in for SendARP of Windows' iphlpapi.dll, built as libiphlpapi.so beside ModbusMonitor.exe,
 * where Mono finds it for NetworkUtils' [DllImport("iphlpapi.dll")].
 * It looks DestIP up in the system's ARP table (/proc/net/arp); SrcIP is not used.
 */
#include <stdio.h>
#include <string.h>
#include <arpa/inet.h>

int SendARP(int DestIP, int SrcIP, unsigned char *pMacAddr, int *PhyAddrLen)
{
	struct in_addr dest;
	char line[256];
	char ip[64];
	unsigned int mac[6];
	int found = 0;
	FILE *arp = fopen("/proc/net/arp", "r");

	(void)SrcIP;
	if (arp == NULL)
		return 1;
	/* DestIP holds the address bytes in network order, as in_addr does. */
	dest.s_addr = (in_addr_t)DestIP;
	while (!found && fgets(line, sizeof line, arp) != NULL)
	{
		if (sscanf(line, "%63s %*s %*s %x:%x:%x:%x:%x:%x", ip, &mac[0], &mac[1], &mac[2], &mac[3], &mac[4], &mac[5]) == 7
			&& strcmp(ip, inet_ntoa(dest)) == 0)
		{
			for (int i = 0; i < 6; i++)
				pMacAddr[i] = (unsigned char)mac[i];
			*PhyAddrLen = 6;
			found = 1;
		}
	}
	fclose(arp);
	return found ? 0 : 1;
}
