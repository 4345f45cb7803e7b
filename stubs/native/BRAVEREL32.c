/* Stand-in for the host system's native DLL (BRAVEREL32.dll): each call goes to the managed host stand-in (stubs/HostStandIn.cs). */
typedef int (*tx_fn)(int, int, int, void *, int, int);
typedef int (*rx_fn)(int, int, int);
typedef int (*csi_fn)(void);
typedef int (*dev_fn)(unsigned int);

static tx_fn tx;
static rx_fn rx;
static csi_fn csi;
static dev_fn id, grd;

void BRAVEREL32SetHandlers(tx_fn tx_, rx_fn rx_, csi_fn csi_, dev_fn id_, dev_fn grd_)
{
	tx = tx_; rx = rx_; csi = csi_; id = id_; grd = grd_;
}

int BRAVEREL32TxMessage(int hwnd, int msg, int wParam, void *lParam, int type, int length)
{
	return tx ? tx(hwnd, msg, wParam, lParam, type, length) : 0;
}

int BRAVEREL32RxMessage(int hwnd, int wParam, int lParam)
{
	return rx ? rx(hwnd, wParam, lParam) : 0;
}

int GetCSIHandleFromDLL(void)
{
	return csi ? csi() : 0;
}

int GetIDHandleFromDLL(unsigned int device)
{
	return id ? id(device) : 0;
}

int GetGRDHandleFromDLL(unsigned int device)
{
	return grd ? grd(device) : 0;
}
