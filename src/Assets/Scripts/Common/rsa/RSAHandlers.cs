/*
 * Callbacks for finished RSA key generation and for decrypted bytes with an extra object
 * parameter.
 */
using System.Net.Sockets;
using System.Security.Cryptography;
using UnityEngine;

namespace common
{
    public delegate void OnRSAGenerateHandler();

    public delegate void OnRSADecryptHandler(byte[] data, object param);
}
