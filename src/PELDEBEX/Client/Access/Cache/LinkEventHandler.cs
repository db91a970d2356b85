/*
 * Link notifications use this signature, and their details travel in a LinkEventArgs object.
 */
namespace PELDEBEX.Client.Access.Cache;

public delegate void LinkEventHandler(object sender, LinkEventArgs e);
