<script>
// Shows the protected values of an exported page. Each one is kept in the data attribute of a
// span, encrypted with the export password the way "openssl enc -aes-256-cbc -md md5 -a" does:
// base 64 of "Salted__", 8 bytes of salt and the cipher text; key and IV come from MD5 of the
// password and the salt (EVP_BytesToKey). decryptText(id) asks for the password once and puts
// the value (HTML-encoded before it was encrypted) in place of the dots.
var exportPassword = null;

function md5(bytes) {
    var s = [7, 12, 17, 22, 7, 12, 17, 22, 7, 12, 17, 22, 7, 12, 17, 22, 5, 9, 14, 20, 5, 9, 14, 20, 5, 9, 14, 20, 5, 9, 14, 20,
             4, 11, 16, 23, 4, 11, 16, 23, 4, 11, 16, 23, 4, 11, 16, 23, 6, 10, 15, 21, 6, 10, 15, 21, 6, 10, 15, 21, 6, 10, 15, 21];
    var k = [];
    for (var i = 0; i < 64; i++) {
        k[i] = Math.floor(Math.abs(Math.sin(i + 1)) * 4294967296) | 0;
    }
    var length = bytes.length;
    var padded = new Uint8Array(((length + 8) >> 6) * 64 + 64);
    padded.set(bytes);
    padded[length] = 0x80;
    var bits = length * 8;
    for (var b = 0; b < 4; b++) {
        padded[padded.length - 8 + b] = (bits >>> (8 * b)) & 0xff;
    }
    var h = [0x67452301, 0xefcdab89 | 0, 0x98badcfe | 0, 0x10325476];
    for (var offset = 0; offset < padded.length; offset += 64) {
        var w = [];
        for (var j = 0; j < 16; j++) {
            var p = offset + j * 4;
            w[j] = padded[p] | (padded[p + 1] << 8) | (padded[p + 2] << 16) | (padded[p + 3] << 24);
        }
        var a = h[0], bb = h[1], c = h[2], d = h[3];
        for (var n = 0; n < 64; n++) {
            var f, g;
            if (n < 16) { f = (bb & c) | (~bb & d); g = n; }
            else if (n < 32) { f = (d & bb) | (~d & c); g = (5 * n + 1) % 16; }
            else if (n < 48) { f = bb ^ c ^ d; g = (3 * n + 5) % 16; }
            else { f = c ^ (bb | ~d); g = (7 * n) % 16; }
            var t = d;
            d = c;
            c = bb;
            var sum = (a + f + k[n] + w[g]) | 0;
            bb = (bb + ((sum << s[n]) | (sum >>> (32 - s[n])))) | 0;
            a = t;
        }
        h[0] = (h[0] + a) | 0; h[1] = (h[1] + bb) | 0; h[2] = (h[2] + c) | 0; h[3] = (h[3] + d) | 0;
    }
    var out = new Uint8Array(16);
    for (var q = 0; q < 16; q++) {
        out[q] = (h[q >> 2] >>> (8 * (q % 4))) & 0xff;
    }
    return out;
}

function concatBytes(first, second) {
    var result = new Uint8Array(first.length + second.length);
    result.set(first);
    result.set(second, first.length);
    return result;
}

function decryptData(data, password) {
    var raw;
    try {
        raw = Uint8Array.from(atob(data), function (ch) { return ch.charCodeAt(0); });
    } catch (e) {
        return Promise.reject(new Error("%DecryptionErrorMaybeBadCipher%"));
    }
    if (raw.length < 32 || String.fromCharCode.apply(null, raw.subarray(0, 8)) !== "Salted__") {
        return Promise.reject(new Error("%DecryptionErrorMaybeBadCipher%"));
    }
    if (!window.crypto || !window.crypto.subtle) {
        return Promise.reject(new Error("%DecryptionErrorMaybeBadCipher%"));
    }
    var salt = raw.subarray(8, 16);
    var seed = concatBytes(new TextEncoder().encode(password), salt);
    var derived = new Uint8Array(0);
    var block = new Uint8Array(0);
    while (derived.length < 48) {
        block = md5(concatBytes(block, seed));
        derived = concatBytes(derived, block);
    }
    var key = derived.subarray(0, 32);
    var iv = derived.subarray(32, 48);
    return window.crypto.subtle.importKey("raw", key, { name: "AES-CBC" }, false, ["decrypt"])
        .catch(function () { throw new Error("%InvalidKeySizeSpecified%"); })
        .then(function (cryptoKey) {
            return window.crypto.subtle.decrypt({ name: "AES-CBC", iv: iv }, cryptoKey, raw.subarray(16))
                .catch(function () { throw new Error("%InvalidDecryptionKey%"); });
        })
        .then(function (plain) {
            try {
                return new TextDecoder("utf-8", { fatal: true }).decode(plain);
            } catch (e) {
                throw new Error("%DecryptionErrorMaybeBadKey%");
            }
        });
}

function askPassword(onOk) {
    var overlay = document.createElement("div");
    overlay.setAttribute("style", "position:fixed;left:0;top:0;right:0;bottom:0;background:rgba(0,0,0,0.4);display:flex;align-items:center;justify-content:center;");
    var box = document.createElement("div");
    box.setAttribute("style", "background:#fff;color:#222;padding:16px;border-radius:6px;min-width:260px;font-family:sans-serif;");
    var title = document.createElement("div");
    title.textContent = "%EnterPassword%";
    title.setAttribute("style", "font-weight:bold;margin-bottom:6px;");
    var text = document.createElement("div");
    text.textContent = "%PleaseEnterThePassword%";
    var input = document.createElement("input");
    input.type = "password";
    input.setAttribute("style", "display:block;width:100%;box-sizing:border-box;margin:8px 0;");
    var ok = document.createElement("button");
    ok.textContent = "%OK%";
    var cancel = document.createElement("button");
    cancel.textContent = "%Cancel%";
    cancel.setAttribute("style", "margin-left:6px;");
    var close = function () { document.body.removeChild(overlay); };
    var accept = function () {
        var value = input.value;
        close();
        if (value === "") {
            alert("%BadKey%");
            return;
        }
        onOk(value);
    };
    ok.onclick = accept;
    cancel.onclick = close;
    input.onkeydown = function (e) {
        if (e.key === "Enter") { accept(); }
        if (e.key === "Escape") { close(); }
    };
    box.appendChild(title);
    box.appendChild(text);
    box.appendChild(input);
    box.appendChild(ok);
    box.appendChild(cancel);
    overlay.appendChild(box);
    document.body.appendChild(overlay);
    input.focus();
}

function showDecrypted(element, password) {
    decryptData(element.getAttribute("data"), password).then(function (value) {
        exportPassword = password;
        element.innerHTML = value;
    }, function (error) {
        exportPassword = null;
        alert(error.message);
    });
}

function decryptText(id) {
    var element = document.getElementById(id);
    if (!element || !element.getAttribute("data")) {
        return;
    }
    if (exportPassword !== null) {
        showDecrypted(element, exportPassword);
    } else {
        askPassword(function (password) { showDecrypted(element, password); });
    }
}
</script>
