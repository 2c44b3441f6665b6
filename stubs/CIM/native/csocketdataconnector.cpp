// Stand-in for the native csocketdataconnector.dll that CfcNexTest's SocketDataConnector calls
// through P/Invoke (mapped to this library by CfcNexTest.dll.config). It carries each item-list
// request to the CIM stand-in server (stubs/CIM/CimServer) over TCP, one connection per request:
//   request:  1 byte operation ('C' collect, 'D' distribute), 4 bytes length (big endian), text
//   reply:    1 byte status (0 done, 1 refused), 4 bytes length (big endian), text
// A collect returns the reply text; a refused request or a failed connection fills the caller's
// error buffer (the managed side hands a 2048-character StringBuilder).
#include <arpa/inet.h>
#include <netdb.h>
#include <netinet/in.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <unistd.h>
#include <cerrno>
#include <cstdint>
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <string>

namespace
{
const size_t ERROR_BUFFER_SIZE = 2048;

struct Connector
{
	int timeout = 0;
	int port = 0;
	std::string server;
	bool initialized = false;
};

void SetError(char* error, const std::string& text)
{
	if (error == nullptr)
	{
		return;
	}
	snprintf(error, ERROR_BUFFER_SIZE, "%s", text.c_str());
}

bool SendAll(int fd, const char* data, size_t length)
{
	while (length > 0)
	{
		ssize_t sent = send(fd, data, length, MSG_NOSIGNAL);
		if (sent <= 0)
		{
			return false;
		}
		data += sent;
		length -= static_cast<size_t>(sent);
	}
	return true;
}

bool ReceiveAll(int fd, char* data, size_t length)
{
	while (length > 0)
	{
		ssize_t received = recv(fd, data, length, 0);
		if (received <= 0)
		{
			return false;
		}
		data += received;
		length -= static_cast<size_t>(received);
	}
	return true;
}

// Sends one request and reads the reply; false with error text when the exchange fails or the
// server refuses the request.
bool Exchange(Connector* connector, char operation, const char* request, std::string& reply, std::string& error)
{
	if (connector == nullptr || !connector->initialized)
	{
		error = "socket data connector is not initialized";
		return false;
	}
	addrinfo hints = {};
	hints.ai_family = AF_INET;
	hints.ai_socktype = SOCK_STREAM;
	addrinfo* address = nullptr;
	std::string port = std::to_string(connector->port);
	if (getaddrinfo(connector->server.c_str(), port.c_str(), &hints, &address) != 0 || address == nullptr)
	{
		error = "unable to resolve server " + connector->server;
		return false;
	}
	int fd = socket(address->ai_family, address->ai_socktype, address->ai_protocol);
	if (fd < 0)
	{
		freeaddrinfo(address);
		error = std::string("socket failed: ") + strerror(errno);
		return false;
	}
	if (connector->timeout > 0)
	{
		timeval tv;
		tv.tv_sec = connector->timeout / 1000;
		tv.tv_usec = (connector->timeout % 1000) * 1000;
		setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof(tv));
		setsockopt(fd, SOL_SOCKET, SO_SNDTIMEO, &tv, sizeof(tv));
	}
	if (connect(fd, address->ai_addr, address->ai_addrlen) != 0)
	{
		error = "connect to " + connector->server + ":" + port + " failed: " + strerror(errno);
		freeaddrinfo(address);
		close(fd);
		return false;
	}
	freeaddrinfo(address);

	size_t length = request == nullptr ? 0 : strlen(request);
	unsigned char header[5];
	header[0] = static_cast<unsigned char>(operation);
	uint32_t netLength = htonl(static_cast<uint32_t>(length));
	memcpy(header + 1, &netLength, 4);
	if (!SendAll(fd, reinterpret_cast<char*>(header), 5) || !SendAll(fd, request, length))
	{
		error = "sending the request failed";
		close(fd);
		return false;
	}
	if (!ReceiveAll(fd, reinterpret_cast<char*>(header), 5))
	{
		error = "no reply from the server";
		close(fd);
		return false;
	}
	memcpy(&netLength, header + 1, 4);
	std::string text(ntohl(netLength), '\0');
	if (!text.empty() && !ReceiveAll(fd, &text[0], text.size()))
	{
		error = "incomplete reply from the server";
		close(fd);
		return false;
	}
	close(fd);
	if (header[0] != 0)
	{
		error = text.empty() ? "request refused by the server" : text;
		return false;
	}
	reply = text;
	return true;
}
}

extern "C"
{
void* createEquipmentPtr()
{
	return new Connector();
}

int InitializeSocketDataConnector(void* ptr, int timeout, int port, const char* servername, int convertitemlist,
	int distributionmultiport, int socketdebug, int socketsecurity, int checksumenable)
{
	Connector* connector = static_cast<Connector*>(ptr);
	if (connector == nullptr || servername == nullptr || servername[0] == '\0' || port <= 0)
	{
		return 0;
	}
	connector->timeout = timeout;
	connector->port = port;
	connector->server = servername;
	connector->initialized = true;
	return 1;
}

void* EstablishConnectionSocketDataConnector(void* ptr, const char* connectionType, const char* instanceName,
	const char* servicenameoverride)
{
	return ptr;
}

char* CollectSocketDataConnector(void* ptr, void* connectionptr, const char* inforequest, char* error)
{
	std::string reply;
	std::string text;
	SetError(error, "");
	if (!Exchange(static_cast<Connector*>(ptr), 'C', inforequest, reply, text))
	{
		SetError(error, text);
		return nullptr;
	}
	char* result = static_cast<char*>(malloc(reply.size() + 1));
	memcpy(result, reply.c_str(), reply.size() + 1);
	return result;
}

int DistributeSocketDataConnector(void* ptr, void* connectionptr, const char* inforequest, char* error)
{
	std::string reply;
	std::string text;
	SetError(error, "");
	if (!Exchange(static_cast<Connector*>(ptr), 'D', inforequest, reply, text))
	{
		SetError(error, text);
		return 0;
	}
	return 1;
}

void FreeCharMemorySocketDataConnector(void* ptr)
{
	free(ptr);
}
}
