/* Stand-in for the native library .\Driver\SM2.dll that SM2.cs calls: the same four functions,
 * handing the work to OpenSSL 3's SM2. Keys carry no length: a public key is 64 bytes x||y, a
 * private key 32 bytes, a hash 32 bytes, a signature 64 bytes r||s. Ciphertext is C1||C3||C2 with
 * C1 = 04||x||y. Every function returns 0 on success. */
#include <string.h>
#include <openssl/asn1.h>
#include <openssl/bn.h>
#include <openssl/core_names.h>
#include <openssl/ec.h>
#include <openssl/evp.h>
#include <openssl/obj_mac.h>
#include <openssl/param_build.h>

/* An SM2 key from a 32-byte private key, a 64-byte public key, or both. */
static EVP_PKEY *make_key(const unsigned char *priv, const unsigned char *pub)
{
    unsigned char point[65];
    EVP_PKEY *pkey = NULL;
    BIGNUM *d = NULL;
    EC_GROUP *group = EC_GROUP_new_by_curve_name(NID_sm2);
    OSSL_PARAM_BLD *bld = OSSL_PARAM_BLD_new();
    OSSL_PARAM *params = NULL;
    EVP_PKEY_CTX *ctx = EVP_PKEY_CTX_new_from_name(NULL, "SM2", NULL);

    point[0] = 0x04;
    if (pub != NULL)
        memcpy(point + 1, pub, 64);
    if (priv != NULL) {
        EC_POINT *p = EC_POINT_new(group);
        d = BN_bin2bn(priv, 32, NULL);
        if (p == NULL || !EC_POINT_mul(group, p, d, NULL, NULL, NULL)
            || EC_POINT_point2oct(group, p, POINT_CONVERSION_UNCOMPRESSED, point, 65, NULL) != 65) {
            EC_POINT_free(p);
            goto end;
        }
        EC_POINT_free(p);
    }
    if (!OSSL_PARAM_BLD_push_utf8_string(bld, OSSL_PKEY_PARAM_GROUP_NAME, "SM2", 0)
        || !OSSL_PARAM_BLD_push_octet_string(bld, OSSL_PKEY_PARAM_PUB_KEY, point, 65)
        || (d != NULL && !OSSL_PARAM_BLD_push_BN(bld, OSSL_PKEY_PARAM_PRIV_KEY, d)))
        goto end;
    params = OSSL_PARAM_BLD_to_param(bld);
    if (params == NULL || EVP_PKEY_fromdata_init(ctx) <= 0
        || EVP_PKEY_fromdata(ctx, &pkey, d != NULL ? EVP_PKEY_KEYPAIR : EVP_PKEY_PUBLIC_KEY, params) <= 0)
        pkey = NULL;
end:
    OSSL_PARAM_free(params);
    OSSL_PARAM_BLD_free(bld);
    EVP_PKEY_CTX_free(ctx);
    BN_free(d);
    EC_GROUP_free(group);
    return pkey;
}

/* Copies an ASN.1 INTEGER into 32 big-endian bytes. */
static int int_to_32(const ASN1_TYPE *t, unsigned char *out)
{
    BIGNUM *bn;
    int ok;
    if (t->type != V_ASN1_INTEGER)
        return 0;
    bn = ASN1_INTEGER_to_BN(t->value.integer, NULL);
    ok = bn != NULL && BN_bn2binpad(bn, out, 32) == 32;
    BN_free(bn);
    return ok;
}

static ASN1_TYPE *int_from_32(const unsigned char *in)
{
    ASN1_TYPE *t = ASN1_TYPE_new();
    BIGNUM *bn = BN_bin2bn(in, 32, NULL);
    ASN1_INTEGER *i = BN_to_ASN1_INTEGER(bn, NULL);
    BN_free(bn);
    ASN1_TYPE_set(t, V_ASN1_INTEGER, i);
    return t;
}

static ASN1_TYPE *octets(const unsigned char *in, int len)
{
    ASN1_TYPE *t = ASN1_TYPE_new();
    ASN1_OCTET_STRING *s = ASN1_OCTET_STRING_new();
    ASN1_OCTET_STRING_set(s, in, len);
    ASN1_TYPE_set(t, V_ASN1_OCTET_STRING, s);
    return t;
}

int SM2Enc(const unsigned char *pKey, const unsigned char *pInData, unsigned int nInDataLen,
           unsigned char *pOutData, unsigned int *nOutDataLen)
{
    int ret = 1;
    size_t len = 0;
    unsigned char *der = NULL;
    const unsigned char *p;
    STACK_OF(ASN1_TYPE) *seq = NULL;
    EVP_PKEY *pkey = make_key(NULL, pKey);
    EVP_PKEY_CTX *ctx = pkey != NULL ? EVP_PKEY_CTX_new_from_pkey(NULL, pkey, NULL) : NULL;

    *nOutDataLen = 0;
    if (ctx == NULL || EVP_PKEY_encrypt_init(ctx) <= 0
        || EVP_PKEY_encrypt(ctx, NULL, &len, pInData, nInDataLen) <= 0)
        goto end;
    der = OPENSSL_malloc(len);
    if (der == NULL || EVP_PKEY_encrypt(ctx, der, &len, pInData, nInDataLen) <= 0)
        goto end;
    /* OpenSSL gives SEQUENCE { x, y, C3, C2 }. */
    p = der;
    seq = d2i_ASN1_SEQUENCE_ANY(NULL, &p, (long)len);
    if (seq == NULL || sk_ASN1_TYPE_num(seq) != 4)
        goto end;
    {
        const ASN1_TYPE *c3 = sk_ASN1_TYPE_value(seq, 2), *c2 = sk_ASN1_TYPE_value(seq, 3);
        if (c3->type != V_ASN1_OCTET_STRING || c2->type != V_ASN1_OCTET_STRING
            || ASN1_STRING_length(c3->value.octet_string) != 32)
            goto end;
        pOutData[0] = 0x04;
        if (!int_to_32(sk_ASN1_TYPE_value(seq, 0), pOutData + 1)
            || !int_to_32(sk_ASN1_TYPE_value(seq, 1), pOutData + 33))
            goto end;
        memcpy(pOutData + 65, ASN1_STRING_get0_data(c3->value.octet_string), 32);
        memcpy(pOutData + 97, ASN1_STRING_get0_data(c2->value.octet_string),
               ASN1_STRING_length(c2->value.octet_string));
        *nOutDataLen = 97 + ASN1_STRING_length(c2->value.octet_string);
        ret = 0;
    }
end:
    sk_ASN1_TYPE_pop_free(seq, ASN1_TYPE_free);
    OPENSSL_free(der);
    EVP_PKEY_CTX_free(ctx);
    EVP_PKEY_free(pkey);
    return ret;
}

int SM2Dec(const unsigned char *pKey, const unsigned char *pInData, unsigned int nInDataLen,
           unsigned char *pOutData, unsigned int *nOutDataLen)
{
    int ret = 1, derlen;
    size_t len = 0;
    unsigned char *der = NULL;
    STACK_OF(ASN1_TYPE) *seq = sk_ASN1_TYPE_new_null();
    EVP_PKEY *pkey = make_key(pKey, NULL);
    EVP_PKEY_CTX *ctx = pkey != NULL ? EVP_PKEY_CTX_new_from_pkey(NULL, pkey, NULL) : NULL;

    *nOutDataLen = 0;
    if (ctx == NULL || nInDataLen < 98 || pInData[0] != 0x04)
        goto end;
    sk_ASN1_TYPE_push(seq, int_from_32(pInData + 1));
    sk_ASN1_TYPE_push(seq, int_from_32(pInData + 33));
    sk_ASN1_TYPE_push(seq, octets(pInData + 65, 32));
    sk_ASN1_TYPE_push(seq, octets(pInData + 97, (int)nInDataLen - 97));
    derlen = i2d_ASN1_SEQUENCE_ANY(seq, &der);
    if (derlen <= 0 || EVP_PKEY_decrypt_init(ctx) <= 0
        || EVP_PKEY_decrypt(ctx, NULL, &len, der, derlen) <= 0)
        goto end;
    if (EVP_PKEY_decrypt(ctx, pOutData, &len, der, derlen) <= 0)
        goto end;
    *nOutDataLen = (unsigned int)len;
    ret = 0;
end:
    sk_ASN1_TYPE_pop_free(seq, ASN1_TYPE_free);
    OPENSSL_free(der);
    EVP_PKEY_CTX_free(ctx);
    EVP_PKEY_free(pkey);
    return ret;
}

/* Signs the 32-byte hash as the value e, without hashing it again. */
int SM2Gensig(unsigned char *Signature_data, const unsigned char *hash_result, const unsigned char *privatekey)
{
    int ret = 1;
    unsigned char der[80];
    const unsigned char *p = der;
    size_t len = sizeof(der);
    ECDSA_SIG *sig = NULL;
    EVP_PKEY *pkey = make_key(privatekey, NULL);
    EVP_PKEY_CTX *ctx = pkey != NULL ? EVP_PKEY_CTX_new_from_pkey(NULL, pkey, NULL) : NULL;

    if (ctx != NULL && EVP_PKEY_sign_init(ctx) > 0 && EVP_PKEY_sign(ctx, der, &len, hash_result, 32) > 0
        && (sig = d2i_ECDSA_SIG(NULL, &p, (long)len)) != NULL
        && BN_bn2binpad(ECDSA_SIG_get0_r(sig), Signature_data, 32) == 32
        && BN_bn2binpad(ECDSA_SIG_get0_s(sig), Signature_data + 32, 32) == 32)
        ret = 0;
    ECDSA_SIG_free(sig);
    EVP_PKEY_CTX_free(ctx);
    EVP_PKEY_free(pkey);
    return ret;
}

/* Returns 0 when the signature holds for the hash taken as the value e. */
int SM2Verifysig(const unsigned char *Signature_data, const unsigned char *hash_result, const unsigned char *publickey)
{
    int ret = 1, derlen;
    unsigned char *der = NULL;
    ECDSA_SIG *sig = ECDSA_SIG_new();
    EVP_PKEY *pkey = make_key(NULL, publickey);
    EVP_PKEY_CTX *ctx = pkey != NULL ? EVP_PKEY_CTX_new_from_pkey(NULL, pkey, NULL) : NULL;

    ECDSA_SIG_set0(sig, BN_bin2bn(Signature_data, 32, NULL), BN_bin2bn(Signature_data + 32, 32, NULL));
    derlen = i2d_ECDSA_SIG(sig, &der);
    if (ctx != NULL && derlen > 0 && EVP_PKEY_verify_init(ctx) > 0
        && EVP_PKEY_verify(ctx, der, derlen, hash_result, 32) == 1)
        ret = 0;
    OPENSSL_free(der);
    ECDSA_SIG_free(sig);
    EVP_PKEY_CTX_free(ctx);
    EVP_PKEY_free(pkey);
    return ret;
}
