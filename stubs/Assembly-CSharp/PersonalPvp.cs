// Stand-in for the owner of a Photon PUN view (the networking library is not available here).
public partial class PhotonView { public PhotonPlayer owner; }
