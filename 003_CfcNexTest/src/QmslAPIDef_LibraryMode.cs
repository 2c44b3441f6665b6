using PnPDeviceManagement;
