# Driver of the R.NET replacement (stubs/RDotNet): one R session that evaluates what the engine sends and keeps
# its symbols between calls. Each request is one line: "E <id> <hex of UTF-8 code>" evaluates the code in the
# global environment and keeps its value under <id>; "V <id>" sends that value back. Replies start with \001.
.rdn <- new.env()
.rdn_reply <- function(...) { cat("\001", ..., "\n", sep = ""); flush(stdout()) }
.rdn_hex <- function(s) ifelse(is.na(s), "NA", vapply(enc2utf8(as.character(s)), function(z) paste(charToRaw(z), collapse = ""), ""))
.rdn_unhex <- function(h) {
  if (nchar(h) == 0) return("")
  r <- rawToChar(as.raw(strtoi(substring(h, seq(1, nchar(h), 2), seq(2, nchar(h), 2)), 16L)))
  Encoding(r) <- "UTF-8"
  r
}
.rdn_value <- function(x) {
  if (is.factor(x)) x <- as.character(x)
  if (is.data.frame(x)) { .rdn_reply("F ", nrow(x), " ", ncol(x)); return(invisible()) }
  if (is.character(x)) { .rdn_reply("S ", length(x)); if (length(x)) cat(.rdn_hex(x), sep = "\n"); return(invisible()) }
  if (is.logical(x)) { .rdn_reply("L ", length(x)); if (length(x)) cat(ifelse(is.na(x), "NA", ifelse(x, "1", "0")), sep = "\n"); return(invisible()) }
  if (is.integer(x)) { .rdn_reply("I ", length(x)); if (length(x)) cat(ifelse(is.na(x), "NA", as.character(x)), sep = "\n"); return(invisible()) }
  if (is.numeric(x)) { .rdn_reply("N ", length(x)); if (length(x)) cat(ifelse(is.na(x) & !is.nan(x), "NA", sprintf("%.17g", x)), sep = "\n"); return(invisible()) }
  .rdn_reply("X ", class(x)[1])
}
.rdn_in <- file("stdin", open = "r")
repeat {
  line <- readLines(.rdn_in, n = 1)
  if (length(line) == 0) break
  parts <- strsplit(line, " ", fixed = TRUE)[[1]]
  if (parts[1] == "E") {
    code <- .rdn_unhex(if (length(parts) > 2) parts[3] else "")
    res <- tryCatch({
      value <- NULL
      for (e in parse(text = code)) value <- eval(e, envir = globalenv())
      assign(parts[2], value, envir = .rdn)
      "OK"
    }, error = function(e) paste0("ERR ", .rdn_hex(conditionMessage(e))))
    .rdn_reply(res)
  } else if (parts[1] == "V") {
    .rdn_value(get(parts[2], envir = .rdn))
  }
}
